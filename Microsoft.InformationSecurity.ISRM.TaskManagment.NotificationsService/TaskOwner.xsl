<?xml version="1.0" encoding="utf-8"?>
<!-- $TaskOwner$: the name of the person the serialized tasks are assigned to. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" />
  <xsl:template match="/ArrayOfTask">
    <xsl:value-of select="Task[1]/Owner" />
  </xsl:template>
</xsl:stylesheet>
