/*
 * Data classes for negotiation requests. NegotiationRequest builds on Requests with a loaded
 * status, current stage and decision, plus the list of stages, catalogs and history.
 * NegotiationFields holds the request's form as one flat record, while trainings and breaks are
 * child rows keyed by RequestId. Stages carry their own Sort and role, and each stage lists the
 * decisions allowed in it.
 */
using System;
using System.Collections.Generic;

namespace lk.Models.Employer
{
    public class NegotiationRequest : Requests
    {
        /// <summary>
        /// Plain, non-virtual properties; unlike the integer StageId and StatusId of Requests they
        /// hold whole objects and stay null until assigned.
        /// </summary>
        public NegotiationStatuses NegotiationStatus { get; set; }
        public NegotiationStages NegotiationStage { get; set; }
        public NegotiationStageDecisions NegotiationStageDecision { get; set; }

        public List<NegotiationStages> NegotiationStages { get; set; }
        public List<CatalogByMode> Catalogs { get; set; }
        public List<NegotiationHistory> NegotiationHistory { get; set; }
    }

    /// <summary>
    /// Adds loaded status and decision objects; unlike AbsenceHistory there is no stage object, so
    /// only the inherited StageId identifies the stage.
    /// </summary>
    public class NegotiationHistory : ActionHistory
    {
        public NegotiationStatuses NegotiationStatus { get; set; }
        public NegotiationStageDecisions NegotiationDecision { get; set; }
    }

    /// <summary>
    /// The whole form of one request as a single record: RequestId is its only key, and
    /// Requests.NegotiationFields is a single reference rather than a collection, so a request
    /// links to one such record.
    /// </summary>
    public class NegotiationFields
    {
        public long RequestId { get; set; }
        public string CandidateName { get; set; }
        public DateTime? CandidateBirthday { get; set; }
        public string CandidateAddress { get; set; }
        public string CandidatePhone { get; set; }
        public string PodrCode { get; set; }
        public string PodrName { get; set; }
        public string DepCode { get; set; }
        public string DepName { get; set; }
        public string SiteCode { get; set; }
        public string SiteName { get; set; }
        public string BrigCode { get; set; }
        public string BrigName { get; set; }
        public string PostByVacancy { get; set; }
        public string CategoryByVacancy { get; set; }
        public string WorkCharacter { get; set; }
        public short? WorkerType { get; set; }
        public string BossTabNum { get; set; }
        public string BossLogin { get; set; }
        public string BossName { get; set; }
        public string CategoryByBoss { get; set; }
        public short? Probation { get; set; }
        public short? WorkCharacterCondition { get; set; }
        public string WorkAddress { get; set; }
        public short? MatResponse { get; set; }
        public string MentorName { get; set; }
        public string InstructorName { get; set; }
        public short? ElSignAgreement { get; set; }
        public short? Diirm { get; set; }
        public DateTime? WorkDate { get; set; }
        public string NoteByBoss { get; set; }
        public bool? ControlTraining { get; set; }

        public string IdNumber { get; set; }
        public string LaborConditions { get; set; }
        public string ChemFactors { get; set; }
        public string PhysFactors { get; set; }
        public string BioFactors { get; set; }
        public string HardFactors { get; set; }
        public string OtherFactors { get; set; }
        /// <summary>
        /// Payment, coefficient and shortened time are double?, while Salary, Coefficient and
        /// Category below are strings, so the two groups have to be read differently.
        /// </summary>
        public double? IncreasedPayment { get; set; }
        public double? RegionCoefficient { get; set; }
        public short? ExtraVacation { get; set; }
        public double? ShortenedWorkTime { get; set; }
        public string CategoryCode { get; set; }
        public string FunctionCode { get; set; }
        public string SchedulePhase40 { get; set; }
        public string SchedulePhase30 { get; set; }
        public string Salary { get; set; }
        public string Category { get; set; }
        public string Grade { get; set; }
        public string ExtraVacationNrd { get; set; }
        public string Field { get; set; }
        public string Coefficient { get; set; }
        public string FeatureWorkTime { get; set; }
        public string MedExam { get; set; }
        public short? EarlyPension { get; set; }
        public bool? JobTraining { get; set; }
        public short? JobTrainingType { get; set; }
        public string JobTrainingProfession { get; set; }
        public string JobTrainingCategory { get; set; }
        public bool? JobTrainingContract { get; set; }
        public DateTime? JobTrainingDateBegin { get; set; }
        public DateTime? JobTrainingDateEnd { get; set; }
        public short? JobTrainingWorkTerm { get; set; }
        public bool? CommonTraining { get; set; }
        public string NoteByEmployer { get; set; }
        public DateTime? EmploymentDate { get; set; }

        public virtual Requests Request { get; set; }
    }

    /// <summary>
    /// Sort orders the trainings of one request; Id is int here while RequestId is long, matching
    /// Requests.Id.
    /// </summary>
    public class NegotiationTrainings
    {
        public int Id { get; set; }
        public long RequestId { get; set; }
        public string Name { get; set; }
        public int Sort { get; set; }

        public virtual Requests Request { get; set; }
    }

    public class NegotiationBreaks
    {
        public long Id { get; set; }
        public long RequestId { get; set; }
        public short Type { get; set; }
        /// <summary>
        /// Break start and end are strings, not times, so any parsing or comparison is left to the
        /// reader; Type is a short code.
        /// </summary>
        public string TimeBegin { get; set; }
        public string TimeEnd { get; set; }

        public virtual Requests Request { get; set; }
    }

    /// <summary>
    /// Unlike absence stages, Sort and RoleId sit on the stage itself, which has no link to a
    /// request or type, so the same ordered list applies to all negotiation requests.
    /// </summary>
    public class NegotiationStages
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Sort { get; set; }
        public int? RoleId { get; set; }

        public virtual Roles Role { get; set; }
        public virtual ICollection<NegotiationStageDecisions> NegotiationStageDecisions { get; set; }
    }

    /// <summary>
    /// Decisions available at one stage, found through NegotiationStageId; Code is an integer
    /// separate from Id.
    /// </summary>
    public class NegotiationStageDecisions
    {
        public int Id { get; set; }
        public int NegotiationStageId { get; set; }
        public int Code { get; set; }
        public string Name { get; set; }

        public virtual NegotiationStages NegotiationStage { get; set; }
    }

    /// <summary>
    /// Same shape as AbsenceStatuses: a name and a message per status.
    /// </summary>
    public class NegotiationStatuses
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
    }
}
