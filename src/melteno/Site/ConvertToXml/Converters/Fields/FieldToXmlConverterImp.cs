/*
 * Turns one field into an XML element named after the field's Id. The formatter is chosen by
 * comparing the field's Type string, and the field is cast to the matching concrete DTO. Most
 * formatters normalise text by HTML-decoding and then HTML-encoding it. HTML editor fields keep
 * raw markup in a CDATA section. Media fields become a list of keys. Date fields become an item
 * with day, month, year and a joined string.
 */
using System;
using System.Globalization;
using System.Web;
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.ConvertToXml.Converters.Fields {
    public class FieldToXmlConverterImp : FieldToXmlConverter {
        /// <summary>
        /// The first matching Type wins. Each check is paired with a cast, so a field whose runtime
        /// class does not match its Type string throws InvalidCastException. The field itself must
        /// not be null.
        /// </summary>
        public XElement Convert(FieldDto field) {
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
            if (field.Type == "albumField")
                return ConvertAlbumField((AlbumFieldDto) field);
            
            // Any other Type string, including null, is treated as a text field, so such a field
            // must be a TextFieldDto.
            return ConvertTextField((TextFieldDto) field);
        }

        private static XElement ConvertAlbumField(AlbumFieldDto field) {
            // Decoding before encoding keeps already-encoded text from being encoded twice:
            // "&amp;" and "&" both end up as "&amp;". A null value gives an empty element. XML
            // serialization escapes the stored text once more.
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertTimeField(TimeFieldDto field) {

            // The value is turned to text with its default ToString before the decode/encode step.
            // A null Value gives an empty element.
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value?.ToString()) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertTextField(TextFieldDto field) {
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertTextAreaField(TextAreaFieldDto field) {
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertRadioGroup(RadioGroupDto field) {
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertPasswordField(PasswordFieldDto field) {
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertPageIdField(PageIdFieldDto field) {
            // The value becomes text through its default ToString. A null Value yields an empty
            // element.
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value?.ToString()) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertNumberField(NumberFieldDto field) {
            // Default ToString follows the current culture for numeric types with decimals, so the
            // separator in the output can vary between servers.
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value?.ToString()) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertMediaComboBoxField(MediaComboBoxFieldDto field) {
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertHtmlEditorField(HtmlEditorFieldDto field) {
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertHiddenField(HiddenFieldDto field) {
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertEmailField(EmailFieldDto field) {
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertDecimalField(DecimalFieldDto field) {
            // "##.00##" forces at least two and at most four decimals, with no leading zero. For
            // example, 5 gives "5.00", 3.14159 gives "3.1416", and 0.5 gives ".50". The separator
            // comes from the current culture.
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value?.ToString("##.00##")) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertComboBox(ComboBoxFieldDto field) {
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value) ?? string.Empty);
            return new XElement(field.Id, value);
        }

        private static XElement ConvertCheckBoxField(CheckBoxFieldDto field) {
            // The checked state is written with its default ToString text. This is not the
            // lower-cased form the wxc attributes use.
            var value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(field.Value?.ToString()) ?? string.Empty);
            
            return new XElement(field.Id, value);
        }

        private static XElement ConvertMediaField(MediaFieldDto field) {
            // An empty "keys" element is written even when Value is null, so readers always find a
            // keys child.
            var keys = new XElement("keys");

            if (field.Value != null)
                foreach (var fieldValue in field.Value)
                    keys.Add(new XElement("key", fieldValue));

            return new XElement(field.Id, keys);
        }

        private static XElement ConvertHtmlField(HtmlEditorFieldDto field) {
            // CDATA keeps markup readable rather than entity-escaped. A null value becomes an
            // empty CDATA section.
            var value = field.Value ?? string.Empty;
            return new XElement(field.Id, new XCData(value));
        }

        private static XElement ConvertDateField(DateFieldDto field) {
            // A missing value gives an empty element with no "item" child.
            if (field.Value == null)
                return new XElement(field.Id);

            var date = GetDateTimeValue(field);

            // The "string" child is not zero-padded. For example, month 3 is written as "3", not
            // "03", so its length varies.
            return new XElement(field.Id,
                new XElement("item",
                    new XElement("day", date.Day),
                    new XElement("month", date.Month),
                    new XElement("year", date.Year),
                    new XElement("string", string.Format("{0}-{1}-{2}", date.Year, date.Month, date.Day))
                )
            );
        }

        /// <summary>
        /// Value is known to be non-null here because ConvertDateField returns early on null. A
        /// whitespace-only value skips parsing.
        /// </summary>
        private static DateTime GetDateTimeValue(DateFieldDto field) {
            if (!string.IsNullOrEmpty(field?.Value.Trim()))
                return GetExactDate(field);

            // A blank date is rendered as the current UTC time. Its day can differ from the local
            // day near midnight.
            return DateTime.UtcNow;
        }

        private static DateTime GetExactDate(DateFieldDto field) {
            // Only round-trip "o" strings parse. Any other layout throws FormatException. The
            // value keeps its own kind, so a UTC date is not moved into the server's zone.
            return DateTime.ParseExact(field.Value, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }
}
