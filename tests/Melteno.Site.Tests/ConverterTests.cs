/*
 * xUnit tests that run the site's XML converters over hand-built SDK DTOs (collection, record and
 * page templates, tabs, field configs, pages, records, users and websites) and check the resulting
 * XML with XPath and LINQ to XML. Each test builds converters directly, passing in the tab, field
 * or data converters they are composed of, so no content API or files are involved. Two helpers
 * build a tab and turn one field config into its element through the tab converter. Much of the
 * file pins down edge cases: null lists, null entries, missing ids and names, text forms of
 * booleans, decimals and dates, and converters used from many threads.
 */
namespace Melteno.Site.Tests
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using melteno.sdk.Models;
    using Melteno.Site.ConvertToXml.Converters.CollectionConfig;
    using Melteno.Site.ConvertToXml.Converters.Fields;
    using Melteno.Site.ConvertToXml.Converters.PageConfig;
    using Melteno.Site.ConvertToXml.Converters.PageData;
    using Melteno.Site.ConvertToXml.Converters.Pages;
    using Melteno.Site.ConvertToXml.Converters.RecordConfig;
    using Melteno.Site.ConvertToXml.Converters.RecordData;
    using Melteno.Site.ConvertToXml.Converters.Records;
    using Melteno.Site.ConvertToXml.Converters.Users;
    using Melteno.Site.ConvertToXml.Converters.Websites;
    using Melteno.Site.XmlConverters.ConvertToXml.Converters.TabConfig;
    using Xunit;
    using XmlConverters = Melteno.Site.XmlConverters.ConvertToXml.Converters.CollectionConfig;

    public class ConverterTests
    {
        /// <summary>
        /// Builds a tab whose Name is its id upper-cased, so assertions can tell the id attribute
        /// ("general") from the name attribute ("GENERAL").
        /// </summary>
        private static TabConfigDto Tab(string id, params FieldConfigDto[] fields)
        {
            return new TabConfigDto { Id = id, Name = id.ToUpper(), Fields = fields };
        }

        /// <summary>
        /// Wraps one field config in a tab "t", converts it and returns the tab's only child
        /// element; Single throws when the converter writes no element or several.
        /// </summary>
        private static XElement Field(FieldConfigDto field)
        {
            return new TabConfigToXmlConverterImp().Convert(Tab("t", field)).Elements().Single();
        }

        [Fact]
        public void ConvertsCollectionTemplatesWithTheirTabs()
        {
            var record = new RecordTemplateDto { Id = "newsItem", Name = "News item", Tabs = new[] { Tab("item") } };
            var templates = new[] { new CollectionTemplateDto { Id = "news", Name = "News", RecordTemplate = record, Tabs = new[] { Tab("general", new FieldConfigDto { Type = "textField", Id = "heading", Name = "Heading" }) } } };

            // The twin of the XmlConverters tree takes the one tab converter as well.
            foreach (var wxc in new[] { new CollectionConfigToXmlConverterImp(new TabConfigToXmlConverterImp()).Convert(templates).Wxc, new XmlConverters.CollectionConfigToXmlConverterImp(new TabConfigToXmlConverterImp()).Convert(templates).Wxc })
            {
                // The field's element is named after its Type string ("textField") and sits under
                // its tab, which sits under its collection.
                var heading = wxc.XPathSelectElement("/collections/collection[@id='news'][@name='News']/tab[@id='general'][@name='GENERAL']/textField");
                Assert.Equal("heading", heading.Attribute("id").Value);
                // The config's Name is written as the label attribute.
                Assert.Equal("Heading", heading.Attribute("label").Value);
            }

            // The null entry in the record template list must not make the conversion throw; the
            // record's one tab "item" is expected under its record.
            var records = new RecordConfigToXmlConverterImp(new TabConfigToXmlConverterImp()).Convert(new[] { record, null });
            Assert.Equal("item", records.XPathSelectElement("/records/record[@id='newsItem']/tab").Attribute("id").Value);
        }

        [Fact]
        public void ConvertsUsers()
        {
            var users = new UsersToXmlConverterImp().Convert(new[]
            {
                new UserDto { Id = 7, Email = "ann@example.com", Firstname = "Ann", Lastname = "Lee", IsDeleted = true, CreatedOn = new DateTime(2026, 12, 1, 14, 5, 0) },
            });

            var user = users.XPathSelectElement("/users/user");
            Assert.Equal("7", user.Element("Id").Value);
            Assert.Equal("ann@example.com", user.Element("Email").Value);
            Assert.Equal("true", user.Element("IsDeleted").Value);
            // The expected text puts the month before the day and uses a 24-hour clock.
            Assert.Equal("12/01/2026 14:05:00", user.Element("CreatedOn").Value);
            // A null date gives an element with empty text rather than no element.
            Assert.Equal("", user.Element("UpdatedOn").Value);
            // Not self-closing: the element holds an empty string, unlike the website converter
            // below, which leaves a null date as an empty element.
            Assert.False(user.Element("UpdatedOn").IsEmpty);
        }

        [Fact]
        public void ConvertsWebsites()
        {
            var sites = new WebsitesToXmlConverterImp().Convert(new[]
            {
                new WebsiteDto { Id = "demo", Name = "Demo", Url = "http://demo.example.com", ImageKey = "logo", IsDeleted = false },
            });

            var site = sites.XPathSelectElement("/websites/website");
            // Children come in member order: Id, Name, Url, ImageKey, IsDeleted (lowercase
            // "false") and CreatedOn (empty, as it is null).
            Assert.Equal(new[] { "demo", "Demo", "http://demo.example.com", "logo", "false", "" }, site.Elements().Select(x => x.Value));
            // Self-closing, unlike the users' null dates, which hold an empty string.
            Assert.True(site.Element("CreatedOn").IsEmpty);
            // An empty array still gives a root element, with no children.
            Assert.Empty(new WebsitesToXmlConverterImp().Convert(new WebsiteDto[0]).Root.Elements());
        }

        [Fact]
        public void EachFieldConfigKindWritesItsOwnParts()
        {
            // The null item must be skipped; the Single check below proves only one item element
            // is written.
            var combo = Field(new ComboBoxConfigDto { Type = "comboBox", ConfigItems = new[] { new ComboBoxConfigItemDto { Value = "1", Text = "One" }, null } });
            Assert.Equal("One", combo.XPathSelectElement("items/item[@value='1']").Attribute("text").Value);
            Assert.Single(combo.XPathSelectElements("items/item"));

            var radio = Field(new RadioGroupConfigDto { Type = "radioGroup", Items = new[] { new CheckBoxRadioBoxConfigItemDto { Value = "y", Text = "Yes" } } });
            Assert.Equal("Yes", radio.XPathSelectElement("items/item[@value='y']").Attribute("text").Value);
            // A null Items list still gives an items element, left empty.
            Assert.True(Field(new CheckboxConfigGroup { Type = "checkboxGroup" }).Element("items").IsEmpty);

            var html = Field(new HtmlEditorConfigDto { Type = "htmlEditor", Styles = new[] { new HtmlEditorConfigStyleDto { Name = "Intro", Element = "p", ClassProperty = "intro" } } });
            // Style attributes come in this order: name, element, class.
            Assert.Equal(new[] { "Intro", "p", "intro" }, html.XPathSelectElement("styles/style").Attributes().Select(x => x.Value));

            Assert.Equal("secret", Field(new HiddenConfigFieldDto { Type = "hidden", Value = "secret" }).Attribute("value").Value);
            // A media field writes its root level as the text of an id child, while the media
            // combo box below nests it as root/id.
            Assert.Equal("media/news", Field(new MediaConfigFieldDto { Type = "mediaField", MediaRootLevel = "media/news" }).Element("id").Value);

            var mediaCombo = Field(new MediaComboBoxConfigDto { Type = "mediaComboBox", ShowFiles = true, MediaRootLevel = "media" });
            // ShowFiles is written as the loadFiles attribute, in lowercase.
            Assert.Equal("true", mediaCombo.Attribute("loadFiles").Value);
            Assert.Equal("media", mediaCombo.XPathSelectElement("root/id").Value);

            // The Type string, not the object's class, decides which kind is written, so a base
            // config that claims to be a combo box fails with InvalidCastException.
            Assert.Throws<InvalidCastException>(() => Field(new FieldConfigDto { Type = "comboBox" }));
        }

        [Fact]
        public void BaseAttributesAreAlwaysWrittenInInvariantForms()
        {
            var plain = Field(new FieldConfigDto { Type = "textField", AddToTree = true, IndexScore = 1.5m });
            // Every config gets these five attributes, in this order, whatever its kind.
            Assert.Equal(new[] { "id", "label", "tree", "index", "boost" }, plain.Attributes().Select(x => x.Name.LocalName));
            // Null Id and Name become empty values, booleans are lowercase and 1.5m is written
            // with a dot.
            Assert.Equal(new[] { "", "", "true", "false", "1.5" }, plain.Attributes().Select(x => x.Value));
            // A null IndexScore still gives a boost attribute, with an empty value.
            Assert.Equal("", Field(new FieldConfigDto { Type = "textField" }).Attribute("boost").Value);
            // A plain text field config writes no child elements.
            Assert.False(plain.HasElements);
        }

        [Fact]
        public void PagesConvertedAtTheSameTimeKeepTheirOwnAttributes()
        {
            // Counts bad results; it is changed only through Interlocked because the loop body
            // runs on several threads.
            var wrong = 0;
            // 2000 page conversions run at once, each with its own converters; attributes carried
            // over from another conversion would show as a wrong count, name or id.
            Parallel.For(0, 2000, i =>
            {
                var page = new PageToXmlConverterImp(new PageDataToXmlConverterImp(new FieldToXmlConverterImp())).Convert(new PageDto { Id = i, Name = "p" + i }).Root;
                // A page with only Id and Name set still has exactly four attributes.
                if (page.Attributes().Count() != 4 || page.Attribute("name").Value != "p" + i || page.Attribute("id").Value != i.ToString())
                    Interlocked.Increment(ref wrong);
            });

            Assert.Equal(0, wrong);
        }

        [Fact]
        public void RecordDataWithoutATabInTheTemplateIsLeftOut()
        {
            var template = new RecordTemplateDto { Tabs = new[] { Tab("item") } };
            // "ITEM" matches the Name that Tab gives the template's tab "item"; "Removed tab"
            // matches no tab.
            var record = new RecordDto { Id = 1, RecordData = new[] { new RecordDataDto { Name = "ITEM" }, new RecordDataDto { Name = "Removed tab" } } };

            var wxr = new RecordToXmlConverterImp(new RecordDataToXmlConverterImp(new FieldToXmlConverterImp())).Convert(record, template);

            // Record data is matched to a template tab by the tab's name and written under the
            // tab's id; data without such a tab is dropped.
            Assert.Equal(new[] { "item" }, wxr.Elements().Select(x => x.Name.LocalName));
        }

        [Fact]
        public void NullListsAndNullEntriesAreSkipped()
        {
            // A null field config gives no element.
            Assert.Empty(new TabConfigToXmlConverterImp().Convert(new TabConfigDto { Id = "t", Fields = new FieldConfigDto[] { null } }).Elements());
            // A tab whose Fields list is null gives an element with no children.
            Assert.Empty(new TabConfigToXmlConverterImp().Convert(new TabConfigDto()).Elements());
            Assert.Empty(new RecordConfigToXmlConverterImp(new TabConfigToXmlConverterImp()).Convert(null).Root.Elements());

            var response = new CollectionConfigToXmlConverterImp(new TabConfigToXmlConverterImp()).Convert(null);
            Assert.Empty(response.Wxc.Root.Elements());
            // With no templates the record template list is empty, not null.
            Assert.Empty(response.RecordTemplates);
        }

        [Fact]
        public void CollectionConfigGathersARecordTemplateForEachTemplate()
        {
            var first = new RecordTemplateDto { Id = "a" };
            // One full template with a null tab, a null entry, and a template with only a name, so
            // with no id and no record template.
            var templates = new[] { new CollectionTemplateDto { Id = "one", RecordTemplate = first, Tabs = new TabConfigDto[] { null } }, null, new CollectionTemplateDto { Name = "two" } };
            var converter = new CollectionConfigToXmlConverterImp(new TabConfigToXmlConverterImp());

            var response = converter.Convert(templates);

            // One entry for each template that is not null, in order, null where the template has
            // no record template; the null template adds nothing.
            Assert.Equal(new[] { first, null }, response.RecordTemplates);
            // A missing id or name is written as an empty attribute, so every collection element
            // carries both.
            Assert.Equal(new[] { "one", "" }, response.Wxc.Root.Elements().Select(x => x.Attribute("id").Value));
            Assert.Equal(new[] { "", "two" }, response.Wxc.Root.Elements().Select(x => x.Attribute("name").Value));
            // A second call on the same converter gives only that call's record template, so
            // nothing is carried over from an earlier call.
            Assert.Single(converter.Convert(new[] { templates[0] }).RecordTemplates);
        }

        [Fact]
        public void PageConfigWritesATabsElementOnlyForATabList()
        {
            var converter = new PageConfigToXmlConverterImp(new TabConfigToXmlConverterImp());
            var pages = converter.Convert(new PageConfigDto
            {
                Templates = new[] { new PageTemplateDto { Id = "content", Name = "Content", Tabs = new[] { Tab("main"), null } }, new PageTemplateDto { Id = "empty", Tabs = new TabConfigDto[0] }, new PageTemplateDto { Id = "none" }, null },
            });

            Assert.Equal("main", pages.XPathSelectElement("/pages/page[@id='content'][@name='Content']/tabs/tab").Attribute("id").Value);
            // The null tab is skipped, leaving only "main".
            Assert.Single(pages.XPathSelectElements("/pages/page[@id='content']/tabs/tab"));
            // An empty tab list gives an empty tabs element.
            Assert.True(pages.XPathSelectElement("/pages/page[@id='empty']/tabs").IsEmpty);
            // A null tab list gives no tabs element at all.
            Assert.Null(pages.XPathSelectElement("/pages/page[@id='none']/tabs"));
            // The null template is skipped, leaving three pages.
            Assert.Equal(3, pages.Root.Elements().Count());
            // A config whose Templates list is null gives a root with no pages.
            Assert.Empty(converter.Convert(new PageConfigDto()).Root.Elements());
        }
    }
}
