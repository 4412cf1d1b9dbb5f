/*
 * Checks the connection string that the service builds from the settings Harness.NewService is
 * given, and that building the service fails when the Custom value is removed.
 */
using System;
using Xunit;

namespace ValsaLio.Tests
{
    [Collection("service")]
    public class ConstructorTests
    {
        [Fact]
        public void RegistryValuesWithEncodedPasswordGiveConnectionString()
        {
            Harness.NewService();
            Assert.Equal("Data Source=" + Harness.Server + ";Initial Catalog=Dralanix;Persist Security Info=True;" +
                "User ID=valsalio;Password=Rep0rts1;Connect Timeout=90", new ConnectionInfo().ConnString);
        }

        [Fact]
        public void WinAuthOneGivesIntegratedSecurity()
        {
            // With WinAuth set to 1, the User ID and Password pairs drop out and Integrated
            // Security=True follows the timeout.
            Harness.NewService(values => values["WinAuth"] = "1");
            Assert.Equal("Data Source=" + Harness.Server + ";Initial Catalog=Dralanix;Persist Security Info=True;" +
                "Connect Timeout=90;Integrated Security=True", new ConnectionInfo().ConnString);
        }

        [Fact]
        public void MissingValueMakesConstructorThrow()
        {
            Assert.ThrowsAny<Exception>(() => Harness.NewService(values => values.Remove("Custom")));
        }
    }
}
