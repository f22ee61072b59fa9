/*
 * Data classes for absence requests. AbsenceRequest builds on Requests and points to a type, a
 * status and a current stage. Its form data are AbsenceFieldValues, which may own table rows of
 * AbsenceTableItemValues cells. Types carry field conditions and an ordered list of stages, and
 * each stage lists its own decisions. AbsenceDecisionRequest and InvolveRequest are payloads for
 * recording a decision, and AbsenceExt wraps a request with access flags. Relations pair an Id
 * property with a virtual navigation property of the matching type.
 */
using System;
using System.Collections.Generic;

namespace lk.Models.Employer
{
    public class AbsenceTypes
    {
        public int Id { get; set; }
        /// <summary>
        /// Nullable, so a type may stand without a parent type.
        /// </summary>
        public int? ParentId { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public bool? IsRequest { get; set; }
        public bool? IsDelete { get; set; }
        public string Code { get; set; }

        /// <summary>
        /// Both collections point back through AbsenceTypeId, so one type owns many field rules and
        /// many ordered stages.
        /// </summary>
        public virtual ICollection<AbsenceTypeFieldCondition> AbsenceTypeFieldCondition { get; set; }
        public virtual ICollection<AbsenceTypeStages> AbsenceTypeStages { get; set; }

        // Не описывать в базе, этих параметров
        public int Level { get; set; }
        public string Route { get; set; }
    }

    public class AbsenceRequest : Requests
    {
        /// <summary>
        /// These are plain, non-virtual properties with no key of their own on this class, unlike
        /// the navigation properties inherited from Requests, so they stay null until assigned.
        /// </summary>
        public AbsenceTypes AbsenceType { get; set; }
        public AbsenceStatuses AbsenceStatus { get; set; }
        public AbsenceRequestStages AbsenceStage { get; set; }

        public List<CatalogByMode> Catalogs { get; set; }

        public List<AbsenceHistory> AbsenceHistory { get; set; }

        public List<AbsenceInvolve> AbsenceInvolve { get; set; }
    }

    public class AbsenceFieldValues
    {
        public long Id { get; set; }
        public long RequestId { get; set; }
        public string Name { get; set; }
        public string Caption { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Held as a string whatever Type says, so a number or date has to be converted by the
        /// reader.
        /// </summary>
        public string Value { get; set; }
        public string Source { get; set; }
        public bool? Required { get; set; }
        public int? Sort { get; set; }
        public string Style { get; set; }
        public long? FileId { get; set; }

        public virtual AbsenceFiles File { get; set; }
        public virtual Requests Request { get; set; }
        /// <summary>
        /// A field can own table rows: AbsenceTableItems.AbsenceTableId points back here, and each
        /// row holds its cells as AbsenceTableItemValues.
        /// </summary>
        public virtual ICollection<AbsenceTableItems> AbsenceTableItems { get; set; }
    }

    public class AbsenceTableItems
    {
        public long Id { get; set; }
        public long AbsenceTableId { get; set; }

        public virtual AbsenceFieldValues AbsenceTable { get; set; }
        public virtual ICollection<AbsenceTableItemValues> AbsenceTableItemValues { get; set; }
    }

    public class AbsenceTableItemValues
    {
        public long Id { get; set; }
        public long TableItemId { get; set; }
        public string Name { get; set; }
        public string Caption { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
        public string Source { get; set; }
        public bool? Required { get; set; }
        public int? Sort { get; set; }
        public string Style { get; set; }
        public long? FileId { get; set; }

        public virtual AbsenceFiles File { get; set; }
        public virtual AbsenceTableItems TableItem { get; set; }
        /// <summary>
        /// MemberwiseClone makes a shallow copy: Id, TableItemId and FileId are copied as they are,
        /// and the copy shares the same File and TableItem objects, so editing those through the
        /// copy edits the original's too.
        /// </summary>
        public AbsenceTableItemValues Clone() => (AbsenceTableItemValues)MemberwiseClone();
    }

    public class AbsenceTypeFieldCondition
    {
        public int Id { get; set; }
        public int AbsenceTypeId { get; set; }
        public string FieldName { get; set; }
        public string ConditionName { get; set; }
        public string ConditionValue { get; set; }

        public virtual AbsenceTypes AbsenceType { get; set; }
    }

    public class AbsenceFiles
    {
        public long Id { get; set; }
        public long? FileNumber { get; set; }
        public string Name { get; set; }
        public string Ext { get; set; }
        /// <summary>
        /// The whole file content is kept as one byte array inside the record.
        /// </summary>
        public byte[] FileStream { get; set; }
        public string OwnerLogin { get; set; }
        public DateTime? TimeUpdate { get; set; }

        public virtual ICollection<AbsenceFieldValues> AbsenceFieldValues { get; set; }
        public virtual ICollection<AbsenceTableItemValues> AbsenceTableItemValues { get; set; }
    }

    public class AbsenceRequestStages
    {
        /// <summary>
        /// Per-request stage list ordered by Sort, each stage with an optional RoleId; it has the
        /// same shape as AbsenceTypeStages but hangs on RequestId instead of a type and has no Podr
        /// column.
        /// </summary>
        public long Id { get; set; }
        public long RequestId { get; set; }
        public int AbsenceStageId { get; set; }
        public int Sort { get; set; }
        public int? RoleId { get; set; }

        public virtual AbsenceStages AbsenceStage { get; set; }
        public virtual Requests Request { get; set; }
        public virtual Roles Role { get; set; }
    }

    public class AbsenceStages
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public virtual ICollection<AbsenceTypeStages> AbsenceTypeStages { get; set; }
        public virtual ICollection<AbsenceRequestStages> AbsenceRequestStages { get; set; }
        public virtual ICollection<AbsenceStageDecisions> AbsenceStageDecisions { get; set; }
    }

    public class AbsenceStatuses
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
    }

    public class AbsenceTypeStages
    {
        public int Id { get; set; }
        public int AbsenceTypeId { get; set; }
        public int AbsenceStageId { get; set; }
        public int Sort { get; set; }
        public int? RoleId { get; set; }
        public string Podr { get; set; }

        public virtual AbsenceStages AbsenceStage { get; set; }
        public virtual AbsenceTypes AbsenceType { get; set; }
        public virtual Roles Role { get; set; }
    }

    public class AbsenceStageDecisions
    {
        public int Id { get; set; }
        public int AbsenceStageId { get; set; }
        /// <summary>
        /// An integer code kept apart from the key Id.
        /// </summary>
        public int Code { get; set; }
        public string Name { get; set; }

        public virtual AbsenceStages AbsenceStage { get; set; }
    }

    public class AbsenceHistory : ActionHistory
    {
        /// <summary>
        /// Loaded objects sitting next to the integer StatusId, DecisionId and StageId already
        /// inherited from ActionHistory.
        /// </summary>
        public AbsenceStatuses AbsenceStatus { get; set; }
        public AbsenceStageDecisions AbsenceDecision { get; set; }
        public AbsenceRequestStages AbsenceStage { get; set; }
    }

    public class AbsenceInvolve : RequestInvolve
    {
        public AbsenceStageDecisions AbsenceDecision { get; set; }
    }


    public class AbsenceDecisionRequest
    {
        public long RequestId { get; set; }
        public string UserLogin { get; set; }
        public string UserName { get; set; }
        public string UserPost { get; set; }
        public bool? IsSubstitute { get; set; }
        public int StageId { get; set; }
        public int DecisionId { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Owner data travel with the decision; OwnerIsContract is short?, the same type as
        /// IsContract on TabNumInRoles and RequestAccess.
        /// </summary>
        public string OwnerBossTabNum { get; set; }
        public string OwnerTabNum{ get; set; }
        public string OwnerSource { get; set; }
        public short? OwnerIsContract { get; set; }
    }

    public class InvolveRequest
    {
        public long RequestId { get; set; }
        public string UserLogin { get; set; }
        public string UserName { get; set; }
        public string UserPost { get; set; }
        public bool? IsSubstitute { get; set; }
        public int StageId { get; set; }
        public int DecisionId { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// Entries to attach as involved participants, on top of the same acting-user fields that
        /// AbsenceDecisionRequest has.
        /// </summary>
        public List<RequestInvolve> Involves { get; set; }
    }


    public class AbsenceExt
    {
        public AbsenceRequest Request { get; set; }

        /// <summary>
        /// Four separate flags, so reading, deciding, deciding as substitute and deciding as
        /// involved participant can each be granted alone.
        /// </summary>
        public bool ReadAccess { get; set; }
        public bool DecisionAccess { get; set; }
        public bool SubstituteDecisionAccess { get; set; }
        public bool InvolveDecisionAccess { get; set; }

        public Family[] Children { get; set; }
        public Family Junior { get; set;}
    }
}
