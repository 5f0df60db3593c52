/*
 * Renders one collection as a document whose "wxc" root carries the collection's metadata as
 * attributes. The root's children are one element per collection data item, then one element per
 * record. Data items go through the injected collection data converter with the whole template.
 * Records go through the record converter with the template's record template. Nullable ids, flags
 * and dates get fixed defaults before they become attribute text, and any attribute whose text is
 * null or empty is left out. The root under construction lives in a field that each call replaces.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using melteno.sdk.Models;
using Melteno.Site.ConvertToXml.Converters.CollectionData;
using Melteno.Site.ConvertToXml.Converters.Records;

namespace Melteno.Site.ConvertToXml.Converters.Collections {
    public class CollectionToXmlConverterImp : CollectionToXmlConverter {
        private readonly CollectionDataToXmlConverter _collectionDataToXml;
        private readonly RecordToXmlConverter _recordToXml;
        private XElement _xElement;
        /// <summary>
        /// Year, month, day, 24-hour hour, minute and second as fixed-width digits with no
        /// separators, so values of the same layout sort correctly as text.
        /// </summary>
        private string _dateFormat = "yyyyMMddHHmmss";

        public CollectionToXmlConverterImp(CollectionDataToXmlConverter collectionDataToXml, RecordToXmlConverter recordToXml) {
            _collectionDataToXml = collectionDataToXml;
            _recordToXml = recordToXml;
        }
        public XDocument Convert(CollectionDto collection, CollectionTemplateDto template) {
            // SetAttribute returns null for missing text, and the XElement constructor skips null
            // content. That is how recordType, name and node can be absent. The isglobal attribute
            // reuses the boolean formatter written for isdeleted.
            _xElement = new XElement(
                "wxc",
                SetAttribute("recordType", collection.TemplateId),
                SetAttribute("id", GetIdValue(collection.Id)),
                SetAttribute("name", collection.Name),
                SetAttribute("isdeleted", GetIsDeletedValue(collection.IsDeleted)),
                SetAttribute("date", GetDateValue(collection.ModifiedOn)),
                SetAttribute("created-on",GetDateValue(collection.CreatedOn)),
                SetAttribute("isglobal", GetIsDeletedValue(collection.IsGlobal)),
                SetAttribute("node", collection.Slug));

            // Collection data children are added before record children, so that order is fixed in
            // the output. A null list adds nothing.
            GetCollectionDataElements(collection.CollectionData ?? new CollectionDataDto[0], template);

            // The template must not be null, because its RecordTemplate is read here and it is
            // also handed to every data item above.
            GetRecordElements(collection.Records ?? new RecordDto[0], template.RecordTemplate);

            return new XDocument(_xElement);
        }

        private string GetDateValue(DateTime? date) {
            // A null date is written as DateTime.MinValue in the same layout, so date and
            // created-on are never dropped.
            return date?.ToString(_dateFormat) ?? DateTime.MinValue.ToString(_dateFormat);
        }
        private static string GetIdValue(int? id) {
            // A missing id becomes "0", so the id attribute is always present.
            return id?.ToString() ?? "0";
        }
        private static string GetIsDeletedValue(bool? boolean) {
            // Boolean ToString gives "True" or "False", and lowering it yields "true" or "false".
            // A null value yields "false", so these attributes always appear.
            return boolean?.ToString().ToLower() ?? "false";
        }

        private void GetCollectionDataElements(IEnumerable<CollectionDataDto> collectionData, CollectionTemplateDto template) {
            foreach (var data in collectionData) {
                _xElement.Add(_collectionDataToXml.Convert(data, template));
            }
        }

        private void GetRecordElements(IEnumerable<RecordDto> records, RecordTemplateDto templateRecordTemplate) {
            foreach (var record in records) {
                _xElement.Add(_recordToXml.Convert(record, templateRecordTemplate));
            }
        }

        /// <summary>
        /// Unlike the collection config converter, which writes empty attributes, this helper drops
        /// the attribute entirely when its text is null or empty.
        /// </summary>
        private static XAttribute SetAttribute(string attributeName, string value) {
            return !string.IsNullOrEmpty(value) ? new XAttribute(attributeName, value) : null;
        }
    }
}
