/*
 * Reads a list of event sources and their logs from the "eventSources" config section and acts on
 * every entry, chosen by one command-line switch: remove, create, write a test entry, or report
 * status. The section is expected as a Hashtable of NameValueCollections, each with "source" and
 * "logName" values, the shape InstallLogSectionHandler.Create returns. Any exception is caught and
 * printed, so the run ends quietly instead of crashing.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Configuration;

namespace MS.IT.Ops.DataAccess
{
	class CreateLog
	{
		public static void Main(string[] args)
		{
			// Defaults to "-h" so a run with no arguments prints usage.
			string action = "-h"; 
			try
			{
				if(args.Length > 0)
				{
					// Lowercasing makes switches case-insensitive, so "-C" acts as "-c".
					action = args[0].ToLower();
				}

				// Obtain list of event logs and sources to configure

				Hashtable eventSourcesList = (Hashtable)ConfigurationSettings.GetConfig("eventSources");
						
				// Only "-h" skips this check; any other switch, even an unknown one that would
				// just print usage, throws here when the section is missing or empty.
				if(action != "-h" && (eventSourcesList == null || eventSourcesList.Count < 1))
						throw new Exception("Config file does not contain event log section '<eventSources>'");
				
				System.Collections.Specialized.NameValueCollection nvc;
				string source, logName;

				switch(action)
				{
					// Removal runs two passes, first deleting every listed source, then every
					// listed log, and skips any that do not exist.
					case "-r":
						foreach (string node in eventSourcesList.Keys) 
						{
							nvc = (System.Collections.Specialized.NameValueCollection)eventSourcesList[node];
							// An entry without a "source" attribute makes this throw, which ends
							// the whole run at the catch below.
							source = nvc["source"].ToString();

							// Delete event sources (if they exist) to allow re-creation
							if(EventLog.SourceExists(source))
							{
								EventLog.DeleteEventSource(source);
								Console.WriteLine("Event source {0} was deleted successfully.",source);
							}
						}	
		
						foreach (string node in eventSourcesList.Keys) 
						{
							nvc = (System.Collections.Specialized.NameValueCollection)eventSourcesList[node];												
							logName = nvc["logName"].ToString();

							// Delete logs (if they exist) to allow re-creation
							if(EventLog.Exists(logName))
							{
								EventLog.Delete(logName);
								Console.WriteLine("Event log {0} was deleted successfully.",logName);
							}
						}

						break;

					// A source that already exists is left as is, whatever log it is registered
					// to, so "-r" must run first to move it.
					case "-c":
						foreach (string node in eventSourcesList.Keys) 
						{
							nvc = (System.Collections.Specialized.NameValueCollection)eventSourcesList[node];
							source = nvc["source"].ToString();
							logName = nvc["logName"].ToString();
							
							if(!EventLog.SourceExists(source))
							{
								EventLog.CreateEventSource(source,logName);
								Console.WriteLine("{1} source was created successfully for {0} event log.",logName,source);
							}
							else
							{
								Console.WriteLine("{0} event log already exists for {1} source.",logName,source);
							}
						}

						break;

					case "-t":
						
						foreach (string node in eventSourcesList.Keys) 
						{
							nvc = (System.Collections.Specialized.NameValueCollection)eventSourcesList[node];
							source = nvc["source"].ToString();
							logName = nvc["logName"].ToString();
							
							// Logging test samples
							if(EventLog.SourceExists(source))
							{
								// The entry goes to whichever log the source is registered to, not
								// necessarily logName.
								EventLog.WriteEntry(source, "Test message for " + source, EventLogEntryType.Information);
							}
							else
							{
								Console.WriteLine("{0} event source does not exist.",source);
							}
						}
						
						Console.WriteLine("Done writing test messages.");

						break;

					// Source and log are checked on their own, so a log can report present while
					// its source is missing.
					case "-s":
						foreach (string node in eventSourcesList.Keys) 
						{
							nvc = (System.Collections.Specialized.NameValueCollection)eventSourcesList[node];
							source = nvc["source"].ToString();
							logName = nvc["logName"].ToString();
							
							if(EventLog.SourceExists(source))
							{
								Console.WriteLine("{0} event source detected.",source);
							}
							else
							{
								Console.WriteLine("Event source {0} does not exist.", source);
							}

							if(EventLog.Exists(logName))
							{
								Console.WriteLine("{0} event log detected.",logName);
							}
							else
							{
								Console.WriteLine("Event log {0} does not exist.",logName);
							}
						}

						break;

					default:
						Console.WriteLine("Usage:");
						Console.WriteLine("CreateLog -c\t Creates event log(s) specified in config file.");
						Console.WriteLine("CreateLog -r\t Removes event log(s) specified in config file.");
						Console.WriteLine("CreateLog -t\t Write test message to event log(s) specified in config file.");
						Console.WriteLine("CreateLog -s\t Reports status");
						break;
				} //switch
			}
			catch(Exception ex)
			{
				// Main returns normally after printing, so the exit code does not show the
				// failure.
				Console.WriteLine(" Message :{0} \n StackTrace: {1}",ex.Message, ex.StackTrace);
			}
		} // main
	} // class
}// namespace
