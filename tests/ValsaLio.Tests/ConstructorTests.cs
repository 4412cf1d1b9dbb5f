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
            PathsKey.Write(PathsKey.Values(Harness.Server, "Rep0rts1"));
            new ValsaLio();
            Assert.Equal("Data Source=" + Harness.Server + ";Initial Catalog=Dralanix;Persist Security Info=True;" +
                "User ID=valsalio;Password=Rep0rts1;Connect Timeout=90", new ConnectionInfo().ConnString);
        }

        [Fact]
        public void WinAuthOneGivesIntegratedSecurity()
        {
            var values = PathsKey.Values(Harness.Server, "Rep0rts1");
            values["WinAuth"] = "1";
            PathsKey.Write(values);
            new ValsaLio();
            Assert.Equal("Data Source=" + Harness.Server + ";Initial Catalog=Dralanix;Persist Security Info=True;" +
                "Connect Timeout=90;Integrated Security=True", new ConnectionInfo().ConnString);
        }

        [Fact]
        public void MissingValueMakesConstructorThrow()
        {
            var values = PathsKey.Values(Harness.Server, "Rep0rts1");
            values.Remove("Custom");
            PathsKey.Write(values);
            Assert.ThrowsAny<Exception>(() => new ValsaLio());
        }
    }
}
