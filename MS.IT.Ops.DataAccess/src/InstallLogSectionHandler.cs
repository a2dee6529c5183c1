/*
 * Turns each XML child of a config section into a NameValueCollection of its attributes, all held
 * in one Hashtable.
 */
using System.Collections;
using System.Configuration;
using System.Xml;
using System.Collections.Specialized;

namespace MS.IT.Ops.DataAccess
{
	public class InstallLogSectionHandler: IConfigurationSectionHandler
	{
		public object Create(object parent, object configContext, System.Xml.XmlNode section)
		{
			Hashtable eventLogList = new Hashtable();
			NameValueCollection nvc;		
			
			int i=1;	

			foreach (XmlNode childNode in section.ChildNodes)
			{
				nvc = new NameValueCollection();
				if (childNode.Attributes != null)
				{					
					foreach (XmlAttribute attribute in childNode.Attributes)
					{
						nvc.Add(attribute.Name,attribute.Value);
					}

					// Keys run "Node1", "Node2", and so on; text and comment nodes have null
					// Attributes and take no number, while an element without attributes gets an
					// empty collection.
					eventLogList.Add("Node" + i++,nvc);
				}
			}

			return eventLogList;
		}


	}
}// namespace
