/*
 * Runs the form validator over posted values and reads its verdict from the XML it writes back.
 * Validate builds a Validator from a rules string, calls IsValid with a bot-check timestamp and
 * parses the resulting document. It also checks that the root's valid attribute agrees with the
 * returned flag. Value and FieldValid then query single fields by id. The tests cover a rules
 * file, the bot check, each rule type, culture-dependent decimals, unknown rules and the email
 * action, whose outcome is recorded as attributes and an exception element.
 */
namespace Melteno.Site.Tests
{
    using System;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using melteno.Site.Managers;
    using Melteno.Site.Helpers;
    using Xunit;

    public class ValidatorTests
    {
        /// <summary>
        /// Each field lists its rules as nested validator elements. The note field has none, which
        /// shows how a field without rules is treated. The default on name is placeholder text that
        /// the required rule must also reject.
        /// </summary>
        private const string Rules = @"<validator id=""contact"">
  <field id=""name""><validator type=""required"" default=""Your name"" /></field>
  <field id=""email""><validator type=""required"" /><validator type=""email"" /></field>
  <field id=""born""><validator type=""date"" /></field>
  <field id=""visit""><validator type=""datetime"" /></field>
  <field id=""age""><validator type=""int"" /></field>
  <field id=""amount""><validator type=""decimal"" /></field>
  <field id=""note"" />
</validator>";

        /// <summary>
        /// A timestamp one minute old, written in the current culture, passes the bot check, which
        /// wants a post older than two seconds.
        /// </summary>
        private static readonly string Human = DateTime.Now.AddMinutes(-1).ToString();

        /// <summary>
        /// The defaults form a post that passes every rule. The year-first date with a single-digit
        /// month and day tests reformatting, and the note's spaces test trimming.
        /// </summary>
        private static NameValueCollection Post(string name = "Ann", string email = "Ann@Example.com", string born = "2001-4-9", string age = "30", string amount = "", string visit = "")
        {
            return new NameValueCollection { { "name", name }, { "email", email }, { "born", born }, { "age", age }, { "amount", amount }, { "visit", visit }, { "note", " hi " } };
        }

        private static XDocument Validate(NameValueCollection post, string botCheck = null, string rules = Rules)
        {
            var validator = new Validator(new XmlManager(rules), post, true);
            var valid = validator.IsValid(botCheck);
            // The result is parsed again as an XDocument so the tests can query it with LINQ to
            // XML and XPath.
            var document = XDocument.Parse(validator.Xml.Xml.OuterXml);
            // Guards every test that goes through this helper: the valid attribute in the document
            // must match what IsValid returned.
            Assert.Equal(valid ? "true" : "false", document.Root.Attribute("valid").Value);
            return document;
        }

        private static string Value(XDocument document, string field)
        {
            // The field id is placed straight into the XPath; a missing element makes Value throw
            // rather than return null.
            return document.XPathSelectElement($"/validator/field[@id='{field}']/value").Value;
        }

        private static string FieldValid(XDocument document, string field)
        {
            return document.XPathSelectElement($"/validator/field[@id='{field}']").Attribute("valid").Value;
        }

        [Fact]
        public void ValidatesAPostedFormAgainstItsRuleFile()
        {
            var file = Path.Combine(Path.GetTempPath(), "melteno-contact.xml");
            File.WriteAllText(file, Rules);
            // Reading the rules from a file must give the same results as a rules string, and the
            // id comes from the root element.
            var validator = new Validator(new FileInfo(file), Post());

            Assert.True(validator.IsValid(Human));
            Assert.Equal("contact", validator.Id);
            var document = XDocument.Parse(validator.Xml.Xml.OuterXml);
            // A human post leaves no bot attribute at all, not bot="false".
            Assert.Null(document.Root.Attribute("bot"));
            // Posted values are normalised: the email is lower-cased, the date is rewritten as
            // day-month-year with zero-padding, and the note is trimmed.
            Assert.Equal("ann@example.com", Value(document, "email"));
            Assert.Equal("09-04-2001", Value(document, "born"));
            Assert.Equal("hi", Value(document, "note"));
            Assert.Equal("true", FieldValid(document, "note"));
        }

        [Fact]
        public void APostWithoutATimestampOlderThanTwoSecondsIsABot()
        {
            // Missing, unparsable and too recent timestamps each count as a bot; the current time
            // is younger than two seconds.
            foreach (var botCheck in new[] { null, "not a date", DateTime.Now.ToString() })
            {
                var document = Validate(Post(), botCheck);

                Assert.Equal("true", document.Root.Attribute("bot").Value);
                Assert.Equal("false", document.Root.Attribute("valid").Value);
                // A bot post marks field validators false even when the value would pass, while a
                // field without rules stays valid.
                Assert.Equal("false", document.XPathSelectElement("/validator/field[@id='age']/validator").Attribute("valid").Value);
                Assert.Equal("true", FieldValid(document, "note"));
            }
        }

        [Fact]
        public void RequiredRejectsAnEmptyValueAndTheDefaultValue()
        {
            // The default is compared without regard to case, so a case-changed copy of the
            // placeholder still fails; whitespace alone counts as empty.
            Assert.Equal("false", FieldValid(Validate(Post(name: "your NAME"), Human), "name"));
            Assert.Equal("false", FieldValid(Validate(Post(name: "  "), Human), "name"));
            Assert.Equal("false", FieldValid(Validate(Post(email: ""), Human), "email"));
        }

        [Fact]
        public void TypeRulesRejectWrongValuesAndAcceptEmptyOnes()
        {
            // Each value here breaks one type rule; "3x" starts with a digit but still fails the
            // int rule.
            var document = Validate(Post(email: "ann@", born: "31-02-2001", age: "3x", visit: "yesterday"), Human);

            Assert.Equal("false", document.XPathSelectElement("/validator/field[@id='email']/validator[@type='email']").Attribute("valid").Value);
            Assert.Equal("false", FieldValid(document, "born"));
            Assert.Equal("false", FieldValid(document, "visit"));
            Assert.Equal("false", FieldValid(document, "age"));
            // An empty value skips the type rule, so the empty amount passes.
            Assert.Equal("true", FieldValid(document, "amount"));

            var dates = Validate(Post(born: "", visit: "2026-12-13"), Human);
            Assert.Equal("true", FieldValid(dates, "born"));
            // A plain date posted to a datetime rule is written back in day-month-year order with
            // a midnight time.
            Assert.Equal("13-12-2026 00:00:00", Value(dates, "visit"));
        }

        [Fact]
        public void ADecimalIsReadWithTheSitesCommaCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // The culture is switched for this thread only and restored in finally, so later tests
            // keep the original.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("nl-NL");
            try
            {
                // A fresh timestamp is written under the new culture, because the static one was
                // formatted under the original culture.
                var human = DateTime.Now.AddMinutes(-1).ToString();
                // The amount typed with a dot is stored with the comma that this culture uses as
                // its decimal separator.
                Assert.Equal("12,50", Value(Validate(Post(amount: "12.50"), human), "amount"));
                Assert.Equal("false", FieldValid(Validate(Post(amount: "twelve"), human), "amount"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AnUnknownRuleTypeFailsTheField()
        {
            var document = Validate(Post(), Human, "<validator id='x'><field id='name'><validator type='colour' /></field></validator>");

            // A rule type the validator does not know records an exception of type type_null and
            // fails its field.
            Assert.Equal("type_null", document.XPathSelectElement("/validator/field/validator/exception").Attribute("type").Value);
            Assert.Equal("false", FieldValid(document, "name"));
        }

        [Fact]
        public void AMissingRuleFileIsInvalid()
        {
            // The file does not exist, so the validator has no rules and must report invalid
            // rather than throw.
            var validator = new Validator(new FileInfo(Path.Combine(Path.GetTempPath(), "melteno-no-such-rules.xml")), Post());

            Assert.False(validator.IsValid(Human));
        }

        [Fact]
        public void AnEmailWithoutAValidRecipientIsNotSent()
        {
            // The action's only recipient has an address that cannot be parsed, so the mail is not
            // sent.
            var rules = "<validator id='x'><field id='name' /><action type='email' subject='Contact'><sender email='site@example.com' name='Site' /><to><r email='not an address' /></to></action></validator>";

            var document = Validate(Post(), Human, rules);

            // The action's outcome is recorded on the root: send is false, and the exception
            // element holds the fixed message for a list with no recipients.
            Assert.Equal("false", document.Root.Attribute("send").Value);
            Assert.Equal("Geen ontvangers", document.Root.Element("exception").Value);
        }

        [Fact]
        public void AnEmailThatTheServerRefusesIsRecordedAsNotSent()
        {
            var rules = "<validator id='x'><field id='name' /><action type='email' subject='Contact'><sender email='site@example.com' name='Site' /><to><r email='ann@example.com' name='Ann' /></to></action></validator>";

            // No SMTP server listens on this machine's port 25 (web.config names none, so localhost).
            var document = XDocument.Parse(SiteHost.Instance.Validate(rules, "name=Ann", Human));

            // Validation and sending are reported separately: the form is valid even though the
            // mail failed.
            Assert.Equal("true", document.Root.Attribute("valid").Value);
            Assert.Equal("false", document.Root.Attribute("send").Value);
            // The exception text depends on the mail error, so only its presence is checked.
            Assert.NotEmpty(document.Root.Element("exception").Value);
        }
    }
}
