// Stand-in for the content API's field DTOs (melteno.sdk.Models): the values of a page's or a
// record's fields and the field configs of a template's tabs, each class chosen by its "type" string.
namespace melteno.sdk.Models
{
    using System;
    using System.Collections.Generic;

    public class FieldDto
    {
        public string Id { get; set; }
        public string Type { get; set; }
    }

    public class TextFieldDto : FieldDto { public string Value { get; set; } }
    public class TextAreaFieldDto : FieldDto { public string Value { get; set; } }
    public class DateFieldDto : FieldDto { public string Value { get; set; } }
    public class TimeFieldDto : FieldDto { public TimeSpan? Value { get; set; } }
    public class HtmlEditorFieldDto : FieldDto { public string Value { get; set; } }
    public class MediaFieldDto : FieldDto { public string[] Value { get; set; } }
    public class MediaComboBoxFieldDto : FieldDto { public string Value { get; set; } }
    public class AlbumFieldDto : FieldDto { public string Value { get; set; } }
    public class CheckBoxFieldDto : FieldDto { public bool? Value { get; set; } }
    public class ComboBoxFieldDto : FieldDto { public string Value { get; set; } }
    public class RadioGroupDto : FieldDto { public string Value { get; set; } }
    public class DecimalFieldDto : FieldDto { public decimal? Value { get; set; } }
    public class NumberFieldDto : FieldDto { public int? Value { get; set; } }
    public class PageIdFieldDto : FieldDto { public int? Value { get; set; } }
    public class EmailFieldDto : FieldDto { public string Value { get; set; } }
    public class PasswordFieldDto : FieldDto { public string Value { get; set; } }
    public class HiddenFieldDto : FieldDto { public string Value { get; set; } }

    public class TabConfigDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public FieldConfigDto[] Fields { get; set; }
    }

    public class FieldConfigDto
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public bool AddToTree { get; set; }
        public bool IsIndexable { get; set; }
        public decimal? IndexScore { get; set; }
    }

    public class ComboBoxConfigItemDto
    {
        public string Value { get; set; }
        public string Text { get; set; }
    }

    public class CheckBoxRadioBoxConfigItemDto
    {
        public string Value { get; set; }
        public string Text { get; set; }
    }

    public class HtmlEditorConfigStyleDto
    {
        public string Name { get; set; }
        public string Element { get; set; }
        public string ClassProperty { get; set; }
    }

    public class ComboBoxConfigDto : FieldConfigDto { public ComboBoxConfigItemDto[] ConfigItems { get; set; } }
    public class RadioGroupConfigDto : FieldConfigDto { public CheckBoxRadioBoxConfigItemDto[] Items { get; set; } }
    public class CheckboxConfigGroup : FieldConfigDto { public CheckBoxRadioBoxConfigItemDto[] Items { get; set; } }
    public class HtmlEditorConfigDto : FieldConfigDto { public HtmlEditorConfigStyleDto[] Styles { get; set; } }
    public class HiddenConfigFieldDto : FieldConfigDto { public string Value { get; set; } }
    public class MediaConfigFieldDto : FieldConfigDto { public string MediaRootLevel { get; set; } }
    public class MediaComboBoxConfigDto : FieldConfigDto
    {
        public bool ShowFiles { get; set; }
        public string MediaRootLevel { get; set; }
    }

    /// <summary>
    /// The DTO class for each "type" string; a field of any other type is a text field, a field
    /// config of any other type has the base members only.
    /// </summary>
    internal static class FieldTypes
    {
        private static readonly Dictionary<string, Type> fields = new Dictionary<string, Type>
        {
            ["dateField"] = typeof(DateFieldDto), ["htmlEditor"] = typeof(HtmlEditorFieldDto),
            ["mediaField"] = typeof(MediaFieldDto), ["checkBox"] = typeof(CheckBoxFieldDto),
            ["comboBox"] = typeof(ComboBoxFieldDto), ["decimalField"] = typeof(DecimalFieldDto),
            ["emailField"] = typeof(EmailFieldDto), ["hidden"] = typeof(HiddenFieldDto),
            ["mediaComboBox"] = typeof(MediaComboBoxFieldDto), ["numberField"] = typeof(NumberFieldDto),
            ["pageIdField"] = typeof(PageIdFieldDto), ["passwordField"] = typeof(PasswordFieldDto),
            ["radioGroup"] = typeof(RadioGroupDto), ["textArea"] = typeof(TextAreaFieldDto),
            ["timeField"] = typeof(TimeFieldDto), ["albumField"] = typeof(AlbumFieldDto),
        };

        private static readonly Dictionary<string, Type> fieldConfigs = new Dictionary<string, Type>
        {
            ["mediaComboBox"] = typeof(MediaComboBoxConfigDto), ["comboBox"] = typeof(ComboBoxConfigDto),
            ["hidden"] = typeof(HiddenConfigFieldDto), ["htmlEditor"] = typeof(HtmlEditorConfigDto),
            ["mediaField"] = typeof(MediaConfigFieldDto), ["radioGroup"] = typeof(RadioGroupConfigDto),
            ["checkboxGroup"] = typeof(CheckboxConfigGroup),
        };

        public static Type Fields(string type)
        {
            return type != null && fields.TryGetValue(type, out var result) ? result : typeof(TextFieldDto);
        }

        public static Type FieldConfigs(string type)
        {
            return type != null && fieldConfigs.TryGetValue(type, out var result) ? result : typeof(FieldConfigDto);
        }
    }
}
