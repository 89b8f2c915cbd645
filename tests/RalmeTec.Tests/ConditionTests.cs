using System;
using System.Xml;
using Microsoft.Win32;
using RalmeTec.ConditionVerify;
using Xunit;

namespace RalmeTec.Tests
{
    /// <summary>
    /// Step conditions as the engine checks them: ConditionHelper over ConditionVerifyFactory.
    /// </summary>
    public class ConditionTests
    {
        private static XmlNode Action(string conditions)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<step><conditions>" + conditions + "</conditions><action><type>Registry</type></action></step>");
            return doc.SelectSingleNode("//action");
        }

        private static bool Meets(string conditions)
        {
            return new ConditionHelper(new ConditionVerifyFactory()).MeetCondition(Action(conditions));
        }

        private static string Condition(string type, string key, string op, string value)
        {
            return $"<condition><type>{type}</type><key>{key}</key><operator>{op}</operator><value>{value}</value></condition>";
        }

        [Theory]
        [InlineData("Equals", "abc", true)]
        [InlineData("Contains", "b", true)]
        [InlineData("In", "xabcx", true)]
        [InlineData("Not contain", "b", false)]
        [InlineData("Not equal", "abc", false)]
        [InlineData("Not in", "xyz", true)]
        [InlineData("equals", "abc", false)]
        public void SystemEnvironmentConditionUsesEachOperator(string op, string value, bool expected)
        {
            Environment.SetEnvironmentVariable("RALMETEC_TEST_ENV", "abc");
            Assert.Equal(expected, Meets(Condition("System environment", "RALMETEC_TEST_ENV", op, value)));
        }

        [Fact]
        public void MissingVariableNeverMeetsEvenANegatedOperator()
        {
            Assert.False(Meets(Condition("System environment", "RALMETEC_TEST_UNSET", "Not equal", "x")));
        }

        [Fact]
        public void RegistryValueConditionReadsTheRegistry()
        {
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\RalmeTecTests\Condition", "Mode", "On");
            string key = @"HKEY_CURRENT_USER\Software\RalmeTecTests\Condition\Mode";
            Assert.True(Meets(Condition("Registry value", key, "Equals", "On")));
            Assert.False(Meets(Condition("Registry value", key, "Equals", "Off")));
        }

        [Fact]
        public void AllConditionsMustHoldAndIncompleteOnesAreIgnored()
        {
            Environment.SetEnvironmentVariable("RALMETEC_TEST_ENV", "abc");
            string met = Condition("System environment", "RALMETEC_TEST_ENV", "Equals", "abc");
            string unmet = Condition("System environment", "RALMETEC_TEST_ENV", "Equals", "x");
            string incomplete = "<condition><type>System environment</type><key>RALMETEC_TEST_ENV</key></condition>";
            Assert.True(Meets(met + incomplete));
            Assert.False(Meets(met + unmet));
            Assert.True(Meets(""));
        }
    }
}
