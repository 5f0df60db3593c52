/*
 * Checks the validator description in two ways: read from XML through XmlManager, or built from a
 * posted dictionary of nested dictionaries and arrays. It checks the attributes, fields, rules and
 * conditions the description exposes, its script notation from ToJson, and its Hash. The alias
 * makes Description the Managers Validator, and each test parses the shared XML again through
 * Read.
 */
namespace Melteno.Site.Tests
{
    using System.Collections.Generic;
    using melteno.Site.Managers;
    using Xunit;
    using Description = Melteno.Site.Managers.Validator;

    public class DescriptionTests
    {
        /// <summary>
        /// One field carries extra attributes and a required rule. The other has a pattern rule
        /// with two conditions, and the second sits on its own indented lines so the tests can show
        /// that surrounding whitespace is trimmed.
        /// </summary>
        private const string File = @"<validator id=""contact"" form=""contactForm"">
  <template>
    Please check {field}.
  </template>
  <field id=""name"" label=""Name"" value=""Ann"">
    <rule validator=""required"" text=""Name is required"" />
  </field>
  <field id=""email"">
    <rule validator=""pattern"" text=""Not an address"">
      <condition>^.+@.+$</condition>
      <condition>
        max:80
      </condition>
    </rule>
  </field>
</validator>";

        private static Description Read()
        {
            // Deserialize hands back an object of the requested type, so the cast is needed before
            // the members can be used.
            return (Description)new XmlManager(File).Deserialize(typeof(Description));
        }

        [Fact]
        public void DescribesAValidatorFileForAScript()
        {
            var validator = Read();

            // The hash is taken from the object under test, so this pins only layout and quoting.
            // Attributes a field lacks, such as label on email, are left out rather than written
            // empty, and a rule without conditions still gets an empty list.
            Assert.Equal(
                "{id: 'contact',form: 'contactForm',hash: " + validator.Hash + ",template: 'Please check {field}.',fields: ["
                + "{id: 'name',label: 'Name',value: 'Ann',rules: [{validator: 'required',text: 'Name is required',conditions: []}]},"
                + "{id: 'email',rules: [{validator: 'pattern',text: 'Not an address',conditions: ['^.+@.+$','max:80']}]}]}",
                validator.ToJson());
        }

        [Fact]
        public void AttributesConditionsAndTemplateAreRead()
        {
            var validator = Read();

            Assert.Equal("contact", validator.Id);
            // Attributes other than id are kept by name in Properties.
            Assert.Equal("contactForm", validator.Properties["form"]);
            Assert.Equal("Please check {field}.", validator.Template);
            Assert.Equal("Ann", validator.Fields["name"].Value);
            Assert.Equal("Name", validator.Fields["name"].Properties["label"]);
            // Conditions keep their document order and lose the whitespace around them.
            Assert.Equal(new[] { "^.+@.+$", "max:80" }, validator.Fields["email"].Rules["pattern"].Conditions);
            Assert.Equal("Not an address", validator.Fields["email"].Rules["pattern"].Text);
        }

        [Fact]
        public void APostedDescriptionHasTheSameHashAsItsFile()
        {
            // This differs from the file in form, label, value and the second condition. The first
            // assertion still expects the file's hash, so those parts are expected not to count
            // toward it.
            var posted = new Description(new Dictionary<string, object>
            {
                ["id"] = "contact",
                ["fields"] = new object[]
                {
                    new Dictionary<string, object> { ["id"] = "name", ["value"] = new object[] { "A", 1 }, ["rules"] = new object[] { new Dictionary<string, object> { ["validator"] = "required", ["text"] = "Name is required" } } },
                    new Dictionary<string, object> { ["id"] = "email", ["rules"] = new object[] { new Dictionary<string, object> { ["validator"] = "pattern", ["text"] = "Not an address", ["conditions"] = new object[] { "^.+@.+$" } } } },
                },
            });

            Assert.Equal(Read().Hash, posted.Hash);
            // An array value is joined with semicolons, and the number becomes its text.
            Assert.Equal("A;1", posted.Fields["name"].Value);
            // An id alone, with no fields, must give a different hash.
            Assert.NotEqual(Read().Hash, new Description(new Dictionary<string, object> { ["id"] = "contact" }).Hash);
        }
    }
}
