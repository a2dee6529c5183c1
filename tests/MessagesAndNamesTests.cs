/*
 * Checks that database and service messages are looked up by key, and how IdentityName splits an
 * account name.
 */
using Microsoft.InformationSecurity.CISF.Security.Principal;
using Microsoft.InformationSecurity.Risk.ResourceMessages;
using Xunit;

namespace Backend.Tests
{
    public class MessagesAndNamesTests
    {
        [Fact]
        public void DatabaseAndServiceMessagesAreReadByKey()
        {
            Assert.Equal("A notification template with this name already exists.", ReadResourceMessage.GetDatabaseMessage("DB_10201"));
            Assert.Equal(RiskDataBaseMessages.DB_10500, ReadResourceMessage.GetDatabaseMessage("DB_10500"));
            Assert.Equal("The notification schedule needs at least one notification.", ReadResourceMessage.GetServiceMessage("ScheduleNotificationsNotValid"));
            // An unknown key gives null, and each lookup reads only its own set, so a database key
            // is not found among the service messages.
            Assert.Null(ReadResourceMessage.GetDatabaseMessage("Violation of UNIQUE KEY constraint"));
            Assert.Null(ReadResourceMessage.GetServiceMessage("DB_10201"));
        }

        [Fact]
        public void IdentityNameSplitsTheDomainFromTheAccount()
        {
            // The domain is the text before the first backslash, and the account is the text after
            // it up to the next one. Name keeps the whole string.
            var ntlm = new IdentityName(@"CORP\jdoe\extra");
            Assert.Equal("CORP", ntlm.Domain);
            Assert.Equal("jdoe", ntlm.sAMAccountName);
            Assert.Equal(@"CORP\jdoe\extra", ntlm.Name);

            // Without a backslash the domain is empty, the whole string is the account, and the
            // person ID stays 0.
            var account = new IdentityName("jdoe");
            Assert.Equal("", account.Domain);
            Assert.Equal("jdoe", account.sAMAccountName);
            Assert.Equal(0, account.PersonId);
        }
    }
}
