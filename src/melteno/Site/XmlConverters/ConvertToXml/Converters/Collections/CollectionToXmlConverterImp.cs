/*
 * Builds a document whose "wxc" root carries the collection's metadata as attributes, followed by
 * one child per collection data entry and then one per record, each made by the injected
 * converters in input order. Id, flags and dates fall back to "0", "false" and DateTime.MinValue,
 * so those attributes always appear. The template id, name and slug attributes are dropped when
 * null or empty. The root is kept in a field that the helper loops append to, so one instance
 * should not convert two collections at once.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Melteno.Site.XmlConverters.ConvertToXml.Converters.CollectionData;
using Melteno.Site.XmlConverters.ConvertToXml.Converters.Records;
using melteno.sdk.Models;

namespace Melteno.Site.XmlConverters.ConvertToXml.Converters.Collections
{
    public class CollectionToXmlConverterImp : CollectionToXmlConverter
    {
        private readonly CollectionDataToXmlConverter _collectionDataToXml;
        private readonly RecordToXmlConverter _recordToXml;
        private XElement _xElement;
        /// <summary>
        /// Fourteen digits with no separators: a four-digit year, then month, day, 24-hour hour,
        /// minutes and seconds, each zero-padded to two.
        /// </summary>
        private string _dateFormat = "yyyyMMddHHmmss";

        public CollectionToXmlConverterImp(CollectionDataToXmlConverter collectionDataToXml, RecordToXmlConverter recordToXml)
        {
            _collectionDataToXml = collectionDataToXml;
            _recordToXml = recordToXml;
        }

        public XDocument Convert(CollectionDto collection, CollectionTemplateDto template)
        {
            _xElement = new XElement("wxc",
                SetAttribute("recordType", collection.TemplateId),
                SetAttribute("id", GetIdValue(collection.Id)),
                SetAttribute("name", collection.Name),
                SetAttribute("isdeleted", GetIsDeletedValue(collection.IsDeleted)),
                SetAttribute("date", GetDateValue(collection.ModifiedOn)),
                SetAttribute("created-on", GetDateValue(collection.CreatedOn)),
                SetAttribute("isglobal", GetIsDeletedValue(collection.IsGlobal)),
                SetAttribute("node", collection.Slug));

            GetCollectionDataElements(collection.CollectionData ?? new CollectionDataDto[0], template);
            // The template is dereferenced here, so a null template throws; null data or record
            // arrays just add no children.
            GetRecordElements(collection.Records ?? new RecordDto[0], template.RecordTemplate);

            return new XDocument(_xElement);
        }

        private string GetDateValue(DateTime? date)
        {
            return date?.ToString( _dateFormat) ?? DateTime.MinValue.ToString(_dateFormat);
        }

        private static string GetIdValue(int? id)
        {
            return id?.ToString() ?? "0";
        }

        private static string GetIsDeletedValue(bool? boolean)
        {
            // bool.ToString gives "True" or "False"; lowercasing makes "true" or "false", and null
            // gives "false".
            return boolean?.ToString().ToLower() ?? "false";
        }

        private void GetCollectionDataElements(IEnumerable<CollectionDataDto> collectionData, CollectionTemplateDto template)
        {
            foreach (var dataDto in collectionData)
            {
                var collectionData1 = dataDto;
                _xElement.Add(_collectionDataToXml.Convert(collectionData1, template));
            }
        }

        private void GetRecordElements(IEnumerable<RecordDto> records, RecordTemplateDto templateRecordTemplate)
        {
            foreach (var recordDto in records)
            {
                var recordDto1 = recordDto;
                _xElement.Add(_recordToXml.Convert(recordDto1, templateRecordTemplate));
            }
        }

        private static XAttribute SetAttribute(string attributeName, string value)
        {
            // Returning null drops the attribute, since XElement ignores null content: an empty
            // Slug means no node attribute.
            return !string.IsNullOrEmpty(value)
                ? new XAttribute(attributeName, value) :
                null;
        }
    }
}
