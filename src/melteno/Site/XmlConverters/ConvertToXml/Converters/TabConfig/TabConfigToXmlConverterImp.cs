/*
 * Turns a tab configuration DTO into a tab XElement with id and name attributes and one child
 * element for each non-null field. Each field element is named after the field's Type string and
 * gets the shared id, label, tree, index and boost attributes. It then gets extra content chosen
 * by that Type: item lists, styles, a hidden value or a media root id. Convert stores the tab in
 * _element so the field methods can append to it, and each call starts a new element. Missing
 * strings become empty attributes or elements rather than being left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.XmlConverters.ConvertToXml.Converters.TabConfig
{
    public class TabConfigToXmlConverterImp : Melteno.Site.ConvertToXml.Converters.TabConfig.TabConfigToXmlConverter, TabConfigToXmlConverter
    {
        /// <summary>
        /// Holds the tab being built; Convert sets it before SetFieldElement appends to it, so the
        /// field methods work only inside a Convert call.
        /// </summary>
        private XElement _element;
        
        public XElement Convert(TabConfigDto tabConfig)
        {
            _element = new XElement("tab",
                SetAttribute("id", tabConfig.Id),
                SetAttribute("name", tabConfig.Name)
            );

            SetFieldElements(tabConfig.Fields);

            return _element;
        }

        private void SetFieldElements(IEnumerable<FieldConfigDto> fields)
        {
            if (fields == null)
            {
                return;
            }

            foreach (var field in fields)
            {
                if (field == null) { continue; }
                SetFieldElement(field);
            }
        }

        private void SetFieldElement(FieldConfigDto field)
        {
            // The field's Type string becomes the element name, so it must be a valid XML name;
            // "comboBox" gives a comboBox element.
            var fieldElement = new XElement(field.Type);

            SetBaseFields(field, fieldElement);

            SetExtraFields(field, fieldElement);

            _element.Add(fieldElement);
        }

        private static void SetBaseFields(FieldConfigDto field, XContainer fieldElement)
        {
            fieldElement.Add(SetAttribute("id", field.Id));

            fieldElement.Add(SetAttribute("label", field.Name));

            // Booleans print as "True" or "False" and are lowercased to "true" or "false".
            fieldElement.Add(SetAttribute("tree", field.AddToTree.ToString().ToLower()));

            fieldElement.Add(SetAttribute("index", field.IsIndexable.ToString().ToLower()));

            // A null IndexScore gives an empty boost; otherwise the invariant culture keeps a dot
            // as decimal mark, so 1.5 gives "1.5" whatever the server culture.
            fieldElement.Add(SetAttribute("boost", field.IndexScore == null ? null : field.IndexScore.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Chooses the extra content by Type and casts the DTO to the matching class; a DTO whose
        /// class does not fit its Type throws InvalidCastException, and any other Type gets only
        /// the base attributes.
        /// </summary>
        private static void SetExtraFields(FieldConfigDto field, XElement fieldElement)
        {
            switch (field.Type)
            {
                case "mediaComboBox":

                    SetMediaComboBox((MediaComboBoxConfigDto)field, fieldElement);

                    break;

                case "comboBox":

                    SetComboBox((ComboBoxConfigDto)field, fieldElement);

                    break;

                case "hidden":

                    SetHiddenField((HiddenConfigFieldDto)field, fieldElement);

                    break;

                case "htmlEditor":

                    SetHtmlEditor((HtmlEditorConfigDto)field, fieldElement);

                    break;

                case "mediaField":

                    SetMediaField((MediaConfigFieldDto)field, fieldElement);

                    break;

                case "radioGroup":

                    SetRadioGroup((RadioGroupConfigDto)field, fieldElement);

                    break;

                case "checkboxGroup":

                    SetCheckBoxGroup((CheckboxConfigGroup)field, fieldElement);

                    break;
            }
        }

        /// <summary>
        /// The items element is added even when there are no items, so readers of the XML always
        /// find it.
        /// </summary>
        private static void SetCheckBoxGroup(CheckboxConfigGroup field, XContainer fieldElement)
        {
            var itemsElement = new XElement("items");

            if (field.Items != null && field.Items.Any())
            {
                SetCheckBoxItemElements(field.Items, itemsElement);
            }

            fieldElement.Add(itemsElement);
        }

        private static void SetCheckBoxItemElements(IEnumerable<CheckBoxRadioBoxConfigItemDto> fieldItems, XElement element)
        {
            if (element == null) { throw new ArgumentNullException("element"); }

            foreach (var fieldItem in fieldItems)
            {
                if (fieldItem == null) { continue; }

                SetCheckBoxGroupItemElement(fieldItem, element);
            }
        }

        private static void SetCheckBoxGroupItemElement(CheckBoxRadioBoxConfigItemDto fieldItem, XContainer element)
        {
            element.Add(new XElement("item",
                    SetAttribute("value", fieldItem.Value),
                    SetAttribute("text", fieldItem.Text)
            ));
        }

        private static void SetRadioGroup(RadioGroupConfigDto field, XContainer fieldElement)
        {
            var itemsElement = new XElement("items");

            if (field.Items != null && field.Items.Any())
            {
                SetRadioGroupItemElements(field.Items, itemsElement);
            }

            fieldElement.Add(itemsElement);
        }
        
        private static void SetRadioGroupItemElements(IEnumerable<CheckBoxRadioBoxConfigItemDto> fieldItems, XContainer element)
        {
            foreach (var fieldItem in fieldItems)
            {
                if (fieldItem == null) { continue; }

                SetRadioGroupItemElement(fieldItem, element);
            }
        }

        private static void SetRadioGroupItemElement(CheckBoxRadioBoxConfigItemDto fieldItem, XContainer element)
        {
            element.Add(new XElement("item",
                    SetAttribute("value", fieldItem.Value),
                    SetAttribute("text", fieldItem.Text)
            ));
        }

        /// <summary>
        /// Adds the media root id directly as an id child, while SetMediaComboBox wraps it in a
        /// root element.
        /// </summary>
        private static void SetMediaField(MediaConfigFieldDto field, XContainer fieldElement)
        {
            fieldElement.Add(SetElementWithValue("id", field.MediaRootLevel));
        }

        private static void SetHtmlEditor(HtmlEditorConfigDto field, XContainer fieldElement)
        {
            var stylesElement = new XElement("styles");

            if (field.Styles != null && field.Styles.Any())
            {
                SetHtmlEditorStyleElements(field.Styles, stylesElement);
            }
            
            fieldElement.Add(stylesElement);
        }

        private static void SetHtmlEditorStyleElements(IEnumerable<HtmlEditorConfigStyleDto> styles, XElement element)
        {
            foreach (var style in styles)
            {
                if (style == null) { continue; }

                SetHtmlEditorStyleElement(style, element);
            }
        }

        private static void SetHtmlEditorStyleElement(HtmlEditorConfigStyleDto style, XContainer element)
        {
            element.Add(new XElement("style",
                SetAttribute("name", style.Name),
                SetAttribute("element", style.Element),
                SetAttribute("class", style.ClassProperty)
            ));
        }

        private static void SetHiddenField(HiddenConfigFieldDto field, XContainer fieldElement)
        {
            fieldElement.Add(SetAttribute("value", field.Value));
        }

        private static void SetComboBox(ComboBoxConfigDto field, XContainer fieldElement)
        {
            var itemsElement = new XElement("items");

            // Only null is checked; an empty list gives the same empty items element.
            if (field.ConfigItems != null)
            {
                SetComboBoxItemElements(field.ConfigItems, itemsElement);
            }

            fieldElement.Add(itemsElement);
        }

        private static void SetComboBoxItemElements(IEnumerable<ComboBoxConfigItemDto> configItems, XElement element)
        {
            foreach (var field in configItems)
            {
                if (field == null) { continue; }

                SetItemElement(field, element);
            }
        }

        private static void SetItemElement(ComboBoxConfigItemDto field, XContainer element)
        {
            element.Add(new XElement("item",
                    SetAttribute("value", field.Value),
                    SetAttribute("text", field.Text)
            ));
        }

        /// <summary>
        /// loadFiles is the lowercased ShowFiles flag, and the media root id goes into root/id.
        /// </summary>
        private static void SetMediaComboBox(MediaComboBoxConfigDto field, XContainer fieldElement)
        {
            fieldElement.Add(SetAttribute("loadFiles", field.ShowFiles.ToString().ToLower()));
        
            var root = new XElement("root");

            root.Add(SetElementWithValue("id", field.MediaRootLevel));

            fieldElement.Add(root);
        }

        /// <summary>
        /// A null or empty value gives an empty element, never a missing one.
        /// </summary>
        private static XElement SetElementWithValue(string name, string value)
        {
            if (string.IsNullOrEmpty(value)) { value = string.Empty; }

            return new XElement(name, value);
        }

        /// <summary>
        /// XAttribute rejects a null value, so null and empty both become an empty attribute, and
        /// every attribute set through here is present in the output.
        /// </summary>
        private static XAttribute SetAttribute(string attributeName, string attributeValue)
        {
            if (string.IsNullOrEmpty(attributeValue)) { attributeValue = string.Empty; }
            return new XAttribute(attributeName, attributeValue);
        }
    }
}
