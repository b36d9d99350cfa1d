// Stand-in for the EWS Managed API's property definitions, property sets and schemas
// (Microsoft.Exchange.WebServices.Data); not the published library. Written from this project's
// callers: a property definition names an entry of an item's property bag (Items.cs).
using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The groups of properties a property set can start from.</summary>
    public enum BasePropertySet
    {
        /// <summary>
        /// Unlike the published library, which also offers IdOnly, this stub's BasePropertySet has
        /// only FirstClassProperties.
        /// </summary>
        FirstClassProperties
    }

    /// <summary>The MAPI types of extended properties.</summary>
    public enum MapiPropertyType
    {
        String,
        SystemTime,
        Integer
    }

    /// <summary>The named property sets of extended properties.</summary>
    public enum DefaultExtendedPropertySet
    {
        Address,
        Appointment
    }

    /// <summary>Anything that names a property of a folder or an item.</summary>
    public abstract class PropertyDefinitionBase
    {
        internal readonly string m_name;

        internal PropertyDefinitionBase(string p_name)
        {
            m_name = p_name;
        }
    }

    /// <summary>A property of the schemas below.</summary>
    public sealed class PropertyDefinition : PropertyDefinitionBase
    {
        internal PropertyDefinition(string p_name) : base(p_name)
        {
        }
    }

    /// <summary>A MAPI property named by its tag, or by a property set and an id.</summary>
    public sealed class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType)
            : base(TagName(tag, mapiType))
        {
            MapiType = mapiType;
        }

        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, int id, MapiPropertyType mapiType)
            : base("ext:" + propertySet + ":0x" + id.ToString("X4") + ":" + mapiType)
        {
            MapiType = mapiType;
        }

        /// <summary>PR_MESSAGE_DELIVERY_TIME and PR_CLIENT_SUBMIT_TIME are the item's received and sent times.</summary>
        private static string TagName(int p_tag, MapiPropertyType p_mapiType)
        {
            // Unlike the published library, where an extended property's value comes back in the
            // item's ExtendedProperties collection, this stub turns these two tags into the same
            // bag names as ItemSchema.DateTimeReceived and DateTimeSent, so either definition
            // reads the same entry. Any other tag gets a name of its own, such as
            // "ext:0x1234:String".
            switch (p_tag)
            {
                case 0x0E06: return "DateTimeReceived";
                case 0x0039: return "DateTimeSent";
                default: return "ext:0x" + p_tag.ToString("X4") + ":" + p_mapiType;
            }
        }

        /// <summary>
        /// Unlike the published library, where MapiType is public and the definition also exposes
        /// its tag, property set and id, this stub keeps only MapiType, and only internally.
        /// </summary>
        internal MapiPropertyType MapiType { get; }
    }

    /// <summary>The properties to load. Every property is kept with the item here, so a set only says what is asked for.</summary>
    public sealed class PropertySet
    {
        private readonly List<PropertyDefinitionBase> m_properties = new List<PropertyDefinitionBase>();

        /// <summary>
        /// Unlike the published library, this stub ignores the base property set, so
        /// FirstClassProperties adds nothing to the set; only the listed additional properties are
        /// kept.
        /// </summary>
        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties)
        {
            m_properties.AddRange(additionalProperties);
        }

        public PropertySet(params PropertyDefinitionBase[] additionalProperties)
        {
            m_properties.AddRange(additionalProperties);
        }

        public void Add(PropertyDefinitionBase property)
        {
            m_properties.Add(property);
        }
    }

    /// <summary>Properties of every object.</summary>
    public class ServiceObjectSchema
    {
        internal ServiceObjectSchema()
        {
        }

        public static readonly PropertyDefinition ExtendedProperties = new PropertyDefinition("ExtendedProperties");
    }

    /// <summary>Properties of folders.</summary>
    public class FolderSchema : ServiceObjectSchema
    {
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName");
    }

    /// <summary>Properties of every item.</summary>
    public class ItemSchema : ServiceObjectSchema
    {
        public static readonly PropertyDefinition Attachments = new PropertyDefinition("Attachments");
        public static readonly PropertyDefinition Body = new PropertyDefinition("Body");
        public static readonly PropertyDefinition Categories = new PropertyDefinition("Categories");
        public static readonly PropertyDefinition DateTimeCreated = new PropertyDefinition("DateTimeCreated");
        public static readonly PropertyDefinition DateTimeReceived = new PropertyDefinition("DateTimeReceived");
        public static readonly PropertyDefinition DateTimeSent = new PropertyDefinition("DateTimeSent");
        public static readonly PropertyDefinition DisplayCc = new PropertyDefinition("DisplayCc");
        public static readonly PropertyDefinition DisplayTo = new PropertyDefinition("DisplayTo");
        public static readonly PropertyDefinition Flag = new PropertyDefinition("Flag");
        public static readonly PropertyDefinition HasAttachments = new PropertyDefinition("HasAttachments");
        public static readonly PropertyDefinition Id = new PropertyDefinition("Id");
        public static readonly PropertyDefinition Importance = new PropertyDefinition("Importance");
        public static readonly PropertyDefinition InReplyTo = new PropertyDefinition("InReplyTo");
        public static readonly PropertyDefinition InternetMessageHeaders = new PropertyDefinition("InternetMessageHeaders");
        public static readonly PropertyDefinition IsReminderSet = new PropertyDefinition("IsReminderSet");
        public static readonly PropertyDefinition IsResend = new PropertyDefinition("IsResend");
        public static readonly PropertyDefinition IsSubmitted = new PropertyDefinition("IsSubmitted");
        public static readonly PropertyDefinition IsUnmodified = new PropertyDefinition("IsUnmodified");
        public static readonly PropertyDefinition ItemClass = new PropertyDefinition("ItemClass");
        public static readonly PropertyDefinition LastModifiedName = new PropertyDefinition("LastModifiedName");
        public static readonly PropertyDefinition LastModifiedTime = new PropertyDefinition("LastModifiedTime");
        public static readonly PropertyDefinition MimeContent = new PropertyDefinition("MimeContent");
        public static readonly PropertyDefinition NormalizedBody = new PropertyDefinition("NormalizedBody");
        public static readonly PropertyDefinition ReminderDueBy = new PropertyDefinition("ReminderDueBy");
        public static readonly PropertyDefinition ReminderMinutesBeforeStart = new PropertyDefinition("ReminderMinutesBeforeStart");
        public static readonly PropertyDefinition RetentionDate = new PropertyDefinition("RetentionDate");
        public static readonly PropertyDefinition Sensitivity = new PropertyDefinition("Sensitivity");
        public static readonly PropertyDefinition Size = new PropertyDefinition("Size");
        public static readonly PropertyDefinition Subject = new PropertyDefinition("Subject");
        public static readonly PropertyDefinition TextBody = new PropertyDefinition("TextBody");
    }

    /// <summary>Properties of tasks.</summary>
    public class TaskSchema : ItemSchema
    {
        public static readonly PropertyDefinition ActualWork = new PropertyDefinition("ActualWork");
        public static readonly PropertyDefinition BillingInformation = new PropertyDefinition("BillingInformation");
        public static readonly PropertyDefinition Companies = new PropertyDefinition("Companies");
        public static readonly PropertyDefinition CompleteDate = new PropertyDefinition("CompleteDate");
        public static readonly PropertyDefinition DueDate = new PropertyDefinition("DueDate");
        public static readonly PropertyDefinition IsComplete = new PropertyDefinition("IsComplete");
        public static readonly PropertyDefinition IsRecurring = new PropertyDefinition("IsRecurring");
        public static readonly PropertyDefinition IsTeamTask = new PropertyDefinition("IsTeamTask");
        public static readonly PropertyDefinition Mileage = new PropertyDefinition("Mileage");
        public static readonly PropertyDefinition Mode = new PropertyDefinition("Mode");
        public static readonly PropertyDefinition Owner = new PropertyDefinition("Owner");
        public static readonly PropertyDefinition PercentComplete = new PropertyDefinition("PercentComplete");
        public static readonly PropertyDefinition Recurrence = new PropertyDefinition("Recurrence");
        public static readonly PropertyDefinition StartDate = new PropertyDefinition("StartDate");
        public static readonly PropertyDefinition Status = new PropertyDefinition("Status");
        public static readonly PropertyDefinition StatusDescription = new PropertyDefinition("StatusDescription");
        public static readonly PropertyDefinition TotalWork = new PropertyDefinition("TotalWork");
    }

    /// <summary>Properties of appointments.</summary>
    public class AppointmentSchema : ItemSchema
    {
        public static readonly PropertyDefinition AppointmentState = new PropertyDefinition("AppointmentState");
        public static readonly PropertyDefinition AppointmentType = new PropertyDefinition("AppointmentType");
        public static readonly PropertyDefinition End = new PropertyDefinition("End");
        public static readonly PropertyDefinition FirstOccurrence = new PropertyDefinition("FirstOccurrence");
        public static readonly PropertyDefinition ICalRecurrenceId = new PropertyDefinition("ICalRecurrenceId");
        public static readonly PropertyDefinition ICalUid = new PropertyDefinition("ICalUid");
        public static readonly PropertyDefinition IsAllDayEvent = new PropertyDefinition("IsAllDayEvent");
        public static readonly PropertyDefinition IsCancelled = new PropertyDefinition("IsCancelled");
        public static readonly PropertyDefinition IsMeeting = new PropertyDefinition("IsMeeting");
        public static readonly PropertyDefinition IsRecurring = new PropertyDefinition("IsRecurring");
        public static readonly PropertyDefinition LastOccurrence = new PropertyDefinition("LastOccurrence");
        public static readonly PropertyDefinition LegacyFreeBusyStatus = new PropertyDefinition("LegacyFreeBusyStatus");
        public static readonly PropertyDefinition Location = new PropertyDefinition("Location");
        public static readonly PropertyDefinition ModifiedOccurrences = new PropertyDefinition("ModifiedOccurrences");
        public static readonly PropertyDefinition OptionalAttendees = new PropertyDefinition("OptionalAttendees");
        public static readonly PropertyDefinition OriginalStart = new PropertyDefinition("OriginalStart");
        public static readonly PropertyDefinition Recurrence = new PropertyDefinition("Recurrence");
        public static readonly PropertyDefinition RequiredAttendees = new PropertyDefinition("RequiredAttendees");
        public static readonly PropertyDefinition Start = new PropertyDefinition("Start");
    }

    /// <summary>Properties of contacts.</summary>
    public class ContactSchema : ItemSchema
    {
        public static readonly PropertyDefinition ContactSource = new PropertyDefinition("ContactSource");
        public static readonly PropertyDefinition Profession = new PropertyDefinition("Profession");
    }

    /// <summary>Properties of contact groups.</summary>
    public class ContactGroupSchema : ItemSchema
    {
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName");
        public static readonly PropertyDefinition FileAs = new PropertyDefinition("FileAs");
        public static readonly PropertyDefinition Members = new PropertyDefinition("Members");
    }
}
