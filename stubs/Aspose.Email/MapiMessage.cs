/*
 * Stand-in for the PST library's message classes (the library is not served here). A message is a
 * plain record of its fields, a bag of extra properties keyed by tag, and its attachments;
 * ToMapiMessageItem reads the type-specific fields (contact, calendar, task, journal) out of that
 * bag. Only the members this program reads are here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Aspose.Email.Mapi
{
    public enum MapiItemType
    {
        None,
        Message,
        Contact,
        Calendar,
        Task,
        Journal,
        Note
    }

    public enum MapiTaskStatus
    {
        NotStarted,
        InProgress,
        Complete,
        Waiting,
        Deferred
    }

    public static class MapiPropertyTag
    {
        /// <summary>
        /// In this stub these tags are small sequential numbers that only key its own property bag.
        /// The library's MapiPropertyTag constants are MAPI property tags, which carry the property
        /// id and type.
        /// </summary>
        public const long PR_CREATION_TIME = 1;
        public const long PR_BIRTHDAY = 2;
        public const long PR_DISPLAY_NAME = 3;
        public const long PR_EMAIL_ADDRESS = 4;
        public const long PR_MOBILE_TELEPHONE_NUMBER = 5;
        public const long PR_TITLE = 6;
        public const long PR_COMPANY_NAME = 7;
        public const long PR_LOCATION = 8;
        public const long PR_DUE_DATE = 9;
        /// <summary>Companies of a task or journal, separated by ';'.</summary>
        public const long PR_COMPANIES = 10;
        public const long PR_TASK_STATUS = 11;
        public const long PR_DESCRIPTION = 12;
    }

    /// <summary>
    /// A property value, kept as text; a date is kept in round-trip form.
    /// </summary>
    public class MapiProperty
    {
        [JsonConstructor]
        public MapiProperty(string value) => Value = value;

        public MapiProperty(DateTime value) : this(value.ToString("o", CultureInfo.InvariantCulture))
        {
        }

        /// <summary>
        /// This stub keeps every value as text and parses dates from round-trip strings. The
        /// library's MapiProperty holds the raw binary value and decodes it according to its type.
        /// </summary>
        [JsonInclude] internal string Value { get; private set; }

        public DateTime GetDateTime() => DateTime.Parse(Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

        public override string ToString() => Value;
    }

    /// <summary>
    /// Reading a tag that is not there gives null rather than throwing.
    /// </summary>
    public class MapiPropertyCollection : Dictionary<long, MapiProperty>
    {
        public new MapiProperty this[long tag]
        {
            get => TryGetValue(tag, out var property) ? property : null;
            set => base[tag] = value;
        }
    }

    public class MapiAttachment
    {
        public string FileName { get; set; }
        public string LongFileName { get; set; }
        public byte[] BinaryData { get; set; }
    }

    public class MapiAttachmentCollection : List<MapiAttachment>
    {
        public void Add(string name, byte[] data)
        {
            Add(new MapiAttachment { FileName = name, LongFileName = name, BinaryData = data });
        }
    }

    public class MapiMessage : IDisposable
    {
        public MapiItemType SupportedType { get; set; } = MapiItemType.Message;
        public string Subject { get; set; }
        public string Body { get; set; }
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public string DisplayTo { get; set; }
        public string DisplayCc { get; set; }
        public string DisplayBcc { get; set; }
        public DateTime DeliveryTime { get; set; }
        public DateTime ClientSubmitTime { get; set; }
        public string InternetMessageId { get; set; }
        public string[] Categories { get; set; }
        [JsonInclude] public MapiPropertyCollection Properties { get; private set; } = new MapiPropertyCollection();
        [JsonInclude] public MapiAttachmentCollection Attachments { get; private set; } = new MapiAttachmentCollection();

        /// <summary>
        /// The typed view of a contact, calendar, task or journal item; null for other types.
        /// </summary>
        public MapiMessageItemBase ToMapiMessageItem()
        {
            string Text(long tag) => Properties[tag]?.ToString();
            string[] Companies() => Text(MapiPropertyTag.PR_COMPANIES)?.Split(';');

            switch (SupportedType)
            {
                case MapiItemType.Contact:
                    return new MapiContact(Properties)
                    {
                        NameInfo = new MapiContactNamePropertySet { DisplayName = Text(MapiPropertyTag.PR_DISPLAY_NAME) },
                        ElectronicAddresses = new MapiContactElectronicAddressPropertySet
                        {
                            Email1 = new MapiContactElectronicAddress { EmailAddress = Text(MapiPropertyTag.PR_EMAIL_ADDRESS) }
                        },
                        Telephones = new MapiContactTelephonePropertySet { MobileTelephoneNumber = Text(MapiPropertyTag.PR_MOBILE_TELEPHONE_NUMBER) },
                        ProfessionalInfo = new MapiContactProfessionalPropertySet
                        {
                            Title = Text(MapiPropertyTag.PR_TITLE),
                            CompanyName = Text(MapiPropertyTag.PR_COMPANY_NAME)
                        }
                    };
                case MapiItemType.Calendar:
                    return new MapiCalendar(Properties) { Location = Text(MapiPropertyTag.PR_LOCATION) };
                case MapiItemType.Task:
                    return new MapiTask(Properties)
                    {
                        DueDate = Properties[MapiPropertyTag.PR_DUE_DATE]?.GetDateTime() ?? DateTime.MinValue,
                        Companies = Companies(),
                        Status = Enum.TryParse(Text(MapiPropertyTag.PR_TASK_STATUS), out MapiTaskStatus status) ? status : MapiTaskStatus.NotStarted
                    };
                case MapiItemType.Journal:
                    return new MapiJournal(Properties) { Companies = Companies(), Description = Text(MapiPropertyTag.PR_DESCRIPTION) };
                default:
                    return null;
            }
        }

        internal MapiMessage Clone() => JsonSerializer.Deserialize<MapiMessage>(JsonSerializer.SerializeToUtf8Bytes(this));

        public void Dispose()
        {
        }
    }

    public abstract class MapiMessageItemBase
    {
        protected MapiMessageItemBase(MapiPropertyCollection properties) => Properties = properties;

        public MapiPropertyCollection Properties { get; }
    }

    public class MapiContact : MapiMessageItemBase
    {
        internal MapiContact(MapiPropertyCollection properties) : base(properties) { }
        public MapiContactNamePropertySet NameInfo { get; internal set; }
        public MapiContactElectronicAddressPropertySet ElectronicAddresses { get; internal set; }
        public MapiContactTelephonePropertySet Telephones { get; internal set; }
        public MapiContactProfessionalPropertySet ProfessionalInfo { get; internal set; }
    }

    public class MapiContactNamePropertySet { public string DisplayName { get; internal set; } }
    public class MapiContactElectronicAddressPropertySet { public MapiContactElectronicAddress Email1 { get; internal set; } }
    public class MapiContactElectronicAddress { public string EmailAddress { get; internal set; } }
    public class MapiContactTelephonePropertySet { public string MobileTelephoneNumber { get; internal set; } }

    public class MapiContactProfessionalPropertySet
    {
        public string Title { get; internal set; }
        public string CompanyName { get; internal set; }
    }

    public class MapiCalendar : MapiMessageItemBase
    {
        internal MapiCalendar(MapiPropertyCollection properties) : base(properties) { }
        public string Location { get; internal set; }
    }

    public class MapiTask : MapiMessageItemBase
    {
        internal MapiTask(MapiPropertyCollection properties) : base(properties) { }
        public DateTime DueDate { get; internal set; }
        public string[] Companies { get; internal set; }
        public MapiTaskStatus Status { get; internal set; }
    }

    public class MapiJournal : MapiMessageItemBase
    {
        internal MapiJournal(MapiPropertyCollection properties) : base(properties) { }
        public string[] Companies { get; internal set; }
        public string Description { get; internal set; }
    }
}
