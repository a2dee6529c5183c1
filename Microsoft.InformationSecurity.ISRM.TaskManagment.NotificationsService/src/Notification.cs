/*
 * Holds a delivery's recipients, subject and body. The constructor starts To as an empty list, so
 * recipients can be added without creating one first.
 */
using System.Collections.Generic;

namespace Microsoft.InformationSecurity.ISRM.TaskManagment.NotificationsService
{
  internal class Notification
  {
    private List<string> recipients; //List of addresses

    public List<string> To
    {
      get { return recipients; }
      set { recipients = value; }
    }
    private string subject;

    public string Subject
    {
      get { return subject; }
      set { subject = value; }
    }
    private string message;

    public string Body
    {
      get { return message; }
      set { message = value; }
    }

    public Notification()
    {
      this.To = new List<string>();
    }
  }
}
