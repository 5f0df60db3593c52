// Stand-in for the content API's data transfer objects (melteno.sdk.Models): pages, the page tree,
// collections, records, templates, users and websites, with only the members that the site reads.
namespace melteno.sdk.Models
{
    using System;
    using System.Collections.Generic;

    public class PageTreeDto
    {
        public int LastId { get; set; }
        public PageTreeNodeDto[] Nodes { get; set; }
    }

    public class PageTreeNodeDto
    {
        public int PageId { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Slug { get; set; }
        public string Url { get; set; }
        public Dictionary<string, string> IncludesPageFieldValues { get; set; }
        public PageTreeNodeDto[] ChildNodes { get; set; }
    }

    public class PageDto
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public string TemplateId { get; set; }
        public string Node { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public PageDataDto[] PageData { get; set; }
    }

    public class PageDataDto
    {
        public string Id { get; set; }
        public FieldDto[] Fields { get; set; }
    }

    public class PageConfigDto
    {
        public PageTemplateDto[] Templates { get; set; }
    }

    public class PageTemplateDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public TabConfigDto[] Tabs { get; set; }
    }

    public class CollectionConfigDto
    {
        public CollectionTemplateDto[] Templates { get; set; }
    }

    public class CollectionTemplateDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public RecordTemplateDto RecordTemplate { get; set; }
        public TabConfigDto[] Tabs { get; set; }
    }

    public class RecordTemplateDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public TabConfigDto[] Tabs { get; set; }
    }

    public class CollectionDto
    {
        public int? Id { get; set; }
        public string TemplateId { get; set; }
        public string Name { get; set; }
        public string Slug { get; set; }
        public bool? IsDeleted { get; set; }
        public bool? IsGlobal { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public CollectionDataDto[] CollectionData { get; set; }
        public RecordDto[] Records { get; set; }
    }

    public class CollectionDataDto
    {
        public string Name { get; set; }
        public FieldDto[] Fields { get; set; }
    }

    public class RecordDto
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public bool? IsDeleted { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public RecordDataDto[] RecordData { get; set; }
    }

    public class RecordDataDto
    {
        public string Name { get; set; }
        public FieldDto[] Fields { get; set; }
    }

    public class UserDto
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public DateTime? DeletedOn { get; set; }
    }

    public class WebsiteDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string ImageKey { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime? CreatedOn { get; set; }
    }
}
