<?xml version="1.0" encoding="utf-8"?>
<!-- $TasksSummaryTable$: the serialized task list as an HTML table. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" omit-xml-declaration="yes" />
  <xsl:template match="/ArrayOfTask">
    <table border="1" cellpadding="4" style="border-collapse: collapse">
      <tr><th>ID</th><th>Task</th><th>Status</th><th>Due</th></tr>
      <xsl:for-each select="Task">
        <tr>
          <td><xsl:value-of select="ID" /></td>
          <td><xsl:value-of select="Title" /></td>
          <td><xsl:value-of select="Status" /></td>
          <td><xsl:value-of select="substring(DueDate, 1, 10)" /></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
