/*
 * Builds one "wxr" element for a record, with attributes first and then the elements the injected
 * record-data converter returns for each record-data entry, matched against the given template.
 * The element being built is kept in an instance field that is shared between Convert and
 * GetRecordDataElements, so one instance must not convert two records at the same time.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Melteno.Site.ConvertToXml.Converters.RecordData;
using melteno.sdk.Models;

namespace Melteno.Site.ConvertToXml.Converters.Records
{
    public class RecordToXmlConverterImp : RecordToXmlConverter
    {
        private readonly RecordDataToXmlConverter _recordDataToXmlConverter;

        private XElement _xElement;

        public RecordToXmlConverterImp(RecordDataToXmlConverter recordDataToXmlConverter)
        {
            _recordDataToXmlConverter = recordDataToXmlConverter;
        }

        public XElement Convert(RecordDto record, RecordTemplateDto templateRecordTemplate)
        {
            _xElement = new XElement("wxr",
                    SetAttribute("id", GetIdValue(record.Id)),
                    SetAttribute("name", record.Name),
                    SetAttribute("isdeleted", GetIsDeletedValue(record.IsDeleted)),
                    SetAttribute("date", GetDateValue(record.ModifiedOn)),
                    SetAttribute("created-on", GetDateValue(record.CreatedOn)));

            // A null RecordData is treated as empty, so the record gets only its attributes.
            GetRecordDataElements(record.RecordData ?? new RecordDataDto[0], templateRecordTemplate);

            return _xElement;
        }

        private static string GetDateValue(DateTime? date)
        {
            string format = "yyyyMMddHHmmss";
            // A missing date falls back to DateTime.MinValue, which gives "00010101000000", so
            // date and created-on are always written.
            return date?.ToString(format) ?? DateTime.MinValue.ToString(format);
        }

        private static string GetIdValue(int? id)
        {
            return id?.ToString() ?? "0";
        }

        private static string GetIsDeletedValue(bool? boolean)
        {
            // A value of true gives "true", and null gives "false".
            return boolean?.ToString().ToLower() ?? "false";
        }

        private void GetRecordDataElements(IEnumerable<RecordDataDto> recordDatas, RecordTemplateDto templateRecordTemplate)
        {
            foreach (var recordData in recordDatas)
            {
                _xElement.Add(_recordDataToXmlConverter.Convert(recordData, templateRecordTemplate));
            }
        }

        private XAttribute SetAttribute(string attributeName, string value)
        {
            // Returning null drops the attribute, because XElement ignores null content; only name
            // can be dropped, since the other values are never empty.
            return !string.IsNullOrEmpty(value) ? new XAttribute(attributeName, value) : null;
        }
    }
}
