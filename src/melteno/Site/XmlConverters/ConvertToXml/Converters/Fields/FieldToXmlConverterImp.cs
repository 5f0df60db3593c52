/*
 * Turns one field into an XML element named after the field's Id, choosing the conversion by the
 * field's Type string and casting the field to the matching class. Most types store the value as
 * text that has been HTML-decoded and then HTML-encoded, with non-string values going through
 * ToString first. Media fields become a list of key children, HTML editor fields a CDATA section,
 * and date fields a day, month, year and string breakdown. A cast that does not match the object's
 * real class throws InvalidCastException.
 */
using System;
using System.Globalization;
using System.Web;
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.XmlConverters.ConvertToXml.Converters.Fields
{
    public class FieldToXmlConverterImp : FieldToXmlConverter
    {
        public XElement Convert(FieldDto field)
        {
            // Checks are exact, case-sensitive string matches tried in order, and the first match
            // wins, so "htmlEditor" is rendered by ConvertHtmlField as CDATA. A null field throws
            // here.
            if (field.Type == "dateField")
                return ConvertDateField((DateFieldDto) field);
            if (field.Type == "htmlEditor")
                return ConvertHtmlField((HtmlEditorFieldDto) field);
            if (field.Type == "mediaField")
                return ConvertMediaField((MediaFieldDto) field);
            if (field.Type == "checkBox")
                return ConvertCheckBoxField((CheckBoxFieldDto) field);
            if (field.Type == "comboBox")
                return ConvertComboBox((ComboBoxFieldDto) field);
            if (field.Type == "decimalField")
                return ConvertDecimalField((DecimalFieldDto) field);
            if (field.Type == "emailField")
                return ConvertEmailField((EmailFieldDto) field);
            if (field.Type == "hidden")
                return ConvertHiddenField((HiddenFieldDto) field);
            if (field.Type == "htmlEditor")
                return ConvertHtmlEditorField((HtmlEditorFieldDto) field);
            if (field.Type == "mediaComboBox")
                return ConvertMediaComboBoxField((MediaComboBoxFieldDto) field);
            if (field.Type == "numberField")
                return ConvertNumberField((NumberFieldDto) field);
            if (field.Type == "pageIdField")
                return ConvertPageIdField((PageIdFieldDto) field);
            if (field.Type == "passwordField")
                return ConvertPasswordField((PasswordFieldDto) field);
            if (field.Type == "radioGroup")
                return ConvertRadioGroup((RadioGroupDto) field);
            if (field.Type == "textArea")
                return ConvertTextAreaField((TextAreaFieldDto) field);
            if (field.Type == "timeField")
                return ConvertTimeField((TimeFieldDto) field);
            
            // Any other Type, null included, is treated as a text field; an object that is not a
            // TextFieldDto makes this cast throw.
            return ConvertTextField((TextFieldDto) field);
        }

        private static XElement ConvertTimeField(TimeFieldDto field)
        {
            // Decoding before encoding stops already-encoded text being encoded twice: "&amp;"
            // decodes to "&" and encodes back to "&amp;", not "&amp;amp;". A null value gives an
            // empty element.
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value?.ToString()) ?? string.Empty);
            // An Id that is not a valid XML name makes the XElement constructor throw; every
            // branch names its element this way.
            return new XElement(field.Id, value);
        }

        private static XElement ConvertTextField(TextFieldDto field)
        {
            // The encoded text is stored as element content, so serialization escapes it once
            // more: "a < b" becomes "a &lt; b" here and is written out as "a &amp;lt; b".
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertTextAreaField(TextAreaFieldDto field)
        {
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertRadioGroup(RadioGroupDto field)
        {
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertPasswordField(PasswordFieldDto field)
        {
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertPageIdField(PageIdFieldDto field)
        {
            // ToString turns the non-string value into text before the same decode-then-encode
            // step; a null value gives an empty element.
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value?.ToString()) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertNumberField(NumberFieldDto field)
        {
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value?.ToString()) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertMediaComboBoxField(MediaComboBoxFieldDto field)
        {
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertHtmlEditorField(HtmlEditorFieldDto field)
        {
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertHiddenField(HiddenFieldDto field)
        {
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertEmailField(EmailFieldDto field)
        {
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertDecimalField(DecimalFieldDto field)
        {
            // The "##.00##" format keeps two to four decimals, rounding past four, and drops a
            // zero integer part, using the current culture's separator: 0.5 gives ".50", 3.14159
            // gives "3.1416" and 12 gives "12.00".
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value?.ToString("##.00##")) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertComboBox(ComboBoxFieldDto field)
        {
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertCheckBoxField(CheckBoxFieldDto field)
        {
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value?.ToString()) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertMediaField(MediaFieldDto field)
        {
            // The keys wrapper is written even when Value is null: Id "img" with values a and b
            // gives <img><keys><key>a</key><key>b</key></keys></img>.
            var element = new XElement("keys");
            if (field.Value != null)
            {
                foreach (var value in field.Value)
                {
                    element.Add(new XElement("key", value));
                }
            }

            return new XElement(field.Id, element);
        }

        private static XElement ConvertHtmlField(HtmlEditorFieldDto field)
        {
            // Unlike the other types, the value is neither decoded nor encoded; CDATA keeps the
            // markup as raw text.
            string value = field.Value ?? string.Empty;
            return new XElement(field.Id, new XCData(value));
        }

        private static XElement ConvertDateField(DateFieldDto field)
        {
            // A null value yields an empty element with no item child.
            if (field.Value == null)
                return new XElement(field.Id);

            var value = GetDateTimeValue(field);

            // Parts are written without zero padding, so month 3 and day 5 appear as 3 and 5 in
            // the string, not 03 and 05.
            return new XElement(
                field.Id,
                new XElement("item",
                    new XElement("day", value.Day),
                    new XElement("month", value.Month),
                    new XElement("year", value.Year),
                    new XElement("string", string.Format("{0}-{1}-{2}", value.Year, value.Month, value.Day))
                )
            );
        }

        private static DateTime GetDateTimeValue(DateFieldDto field)
        {
            // An empty or whitespace-only value renders the current UTC date instead of reaching
            // ParseExact and throwing.
            return !string.IsNullOrEmpty(field?.Value.Trim())
                ? GetExactDate(field)
                : DateTime.UtcNow;
        }

        private static DateTime GetExactDate(DateFieldDto field)
        {
            // Only the round-trip ("o") format parses; any other text throws FormatException. The
            // value keeps its own kind, so a UTC date is not moved into the server's zone.
            var date = DateTime.ParseExact(field.Value, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return date;
        }
    }
}
