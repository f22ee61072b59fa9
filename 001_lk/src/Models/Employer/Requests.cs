/*
 * Shared data classes for the request workflow. Requests is the common record for every process;
 * process-specific data hang off it as navigation properties. The action history, access rows,
 * involved participants and notifications all point back by RequestId or ActionHistoryId.
 * RequestList, NotificationList and the three Params classes are flat shapes for list queries and
 * their filters, and ApiError, CatalogByMode, Catalog and TypeAhead are small transport shapes.
 */
using System;
using System.Collections.Generic;

namespace lk.Models.Employer
{



    public class ApiError
    {
        /// <summary>
        /// Lower-case, underscored names kept as they are, so a serializer matching by name binds
        /// keys spelled the same way.
        /// </summary>
        public string error { get; set; }
        public string error_description { get; set; }
    }

    public class Processes
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public virtual ICollection<Requests> Requests { get; set; }
    }

    /// <summary>
    /// Groups catalog entries under one Name, while each Catalog also carries its own Mode string
    /// and an optional IsDelete flag.
    /// </summary>
    public class CatalogByMode
    {
        public string Name { get; set; }
        public List<Catalog> Catalogs { get; set; }
    }

    public class Catalog
    {
        public string Mode { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public bool? IsDelete { get; set; }
    }

    public class TypeAhead
    {
        public string id { get; set; }
        public string name { get; set; }
        public string info { get; set; }
    }

    // Основной реквест

    public class Requests
    {
        /// <summary>
        /// Id is long, and every class in these files that stores a RequestId uses long to match
        /// it.
        /// </summary>
        public long Id { get; set; }
        public int ProcessId { get; set; }
        public int? ProcessTypeId { get; set; }
        public string OwnerTabNum { get; set; }
        public string OwnerLogin { get; set; }
        public string OwnerName { get; set; }
        public string OwnerPodr { get; set; }
        public string OwnerPodrName { get; set; }
        public string OwnerPost { get; set; }
        public string OwnerSource { get; set; }
        /// <summary>
        /// TimeCreate is always present, while the update, delete and close times are nullable and
        /// may stay empty.
        /// </summary>
        public DateTime TimeCreate { get; set; }
        public DateTime? TimeUpdate { get; set; }
        public DateTime? TimeDelete { get; set; }
        public int StageId { get; set; }
        public int StatusId { get; set; }
        public DateTime? TimeClose { get; set; }

        public virtual Processes Process { get; set; }
        /// <summary>
        /// Negotiation fields are a single reference, while breaks, trainings and the absence
        /// collections are one-to-many.
        /// </summary>
        public virtual NegotiationFields NegotiationFields { get; set; }
        public virtual ICollection<NegotiationBreaks> NegotiationBreaks { get; set; }
        public virtual ICollection<NegotiationTrainings> NegotiationTrainings { get; set; }

        public virtual ICollection<AbsenceFieldValues> AbsenceFieldValues { get; set; }
        public virtual ICollection<AbsenceRequestStages> AbsenceRequestStages { get; set; }


        public virtual ICollection<ActionHistory> ActionHistory { get; set; }
        public virtual ICollection<RequestAccess> RequestAccess { get; set; }
        public virtual ICollection<RequestInvolve> RequestInvolve { get; set; }
    }

    // Для списков требует доп свойства, расширяем класс
    public class RequestList : Requests
    {
        /// <summary>
        /// Display additions: names for process, stage and status alongside the inherited ids, and
        /// a per-row isView flag.
        /// </summary>
        public string ProcessName { get; set; }
        public string StageName { get; set; }
        public string StatusName { get; set; }
        public bool isView { get; set; }
    }


    // Параметры запроса списка для заявок
    public class RequestListParams
    {
        public int ProcessId { get; set; }
        public DateTime? DateBegin { get; set; }
        public DateTime? DateEnd { get; set; }
        public string UserTabNum { get; set; }
        /// <summary>
        /// Role filters pass a role name, Podr and IsContract, the same three parts that
        /// TabNumInRoles stores, though by name instead of by RoleId.
        /// </summary>
        public string RoleName { get; set; }
        public string RolePodr { get; set; }
        public short? RoleIsContract { get; set; }
        /// <summary>
        /// isClose and isOwn are int, not bool, so they can carry more than two values.
        /// </summary>
        public int isClose { get; set; }
        public int isOwn { get; set; }
        public string OwnerPodr { get; set; }
        public string OwnerPodrName { get; set; }
    }


    // Таблички заявок по рабочим процессам

    public class ActionHistory
    {
        /// <summary>
        /// One row per recorded action, holding stage, status and decision as plain integers;
        /// IsInvolve and IsSubstitute are nullable flags for how the user acted.
        /// </summary>
        public long Id { get; set; }
        public long RequestId { get; set; }
        public string UserLogin { get; set; }
        public string UserName { get; set; }
        public string UserPost { get; set; }
        public DateTime TimeCreate { get; set; }
        public int StageId { get; set; }
        public int StatusId { get; set; }
        public int DecisionId { get; set; }
        public string Comment { get; set; }
        public bool? IsInvolve { get; set; }
        public bool? IsSubstitute { get; set; }

        public virtual Requests Request { get; set; }
        /// <summary>
        /// Notifications point back through ActionHistoryId, so one action can raise several
        /// targeted notifications.
        /// </summary>
        public virtual ICollection<Notifications> Notifications { get; set; }
    }

    public class RequestAccess
    {
        public long Id { get; set; }
        public long RequestId { get; set; }
        /// <summary>
        /// Grants visibility by role, tab number, Podr and IsContract, each of which can be left
        /// empty; IsView, IsInvolve and IsSubstitute are nullable flags.
        /// </summary>
        public int? RoleId { get; set; }
        public string TabNum { get; set; }
        public string Podr { get; set; }
        public short? IsContract { get; set; }
        public bool? IsView { get; set; }
        public bool? IsInvolve { get; set; }
        public bool? IsSubstitute { get; set; }

        public virtual Requests Request { get; set; }
        public virtual Roles Role { get; set; }
    }

    // Связанные непроцессные участники
    public class RequestInvolve 
    {
        public long Id { get; set; }
        public long RequestId { get; set; }
        public string InvolveLogin { get; set; }
        public string InvolveName { get; set; }
        public string InvolveTabNum { get; set; }
        public int StageId { get; set; }
        /// <summary>
        /// DecisionId is nullable, unlike StageId, so an entry can exist with no decision.
        /// </summary>
        public int? DecisionId { get; set; }

        public virtual Requests Request { get; set; }
    }

    public class Notifications
    {
        public long Id { get; set; }
        public long ActionHistoryId { get; set; }
        /// <summary>
        /// Addressed the same way as RequestAccess, by role, tab number, Podr and IsContract, with
        /// its own IsView flag.
        /// </summary>
        public int? RoleId { get; set; }
        public string TabNum { get; set; }
        public string Podr { get; set; }
        public short? IsContract { get; set; }
        public bool? IsView { get; set; }

        public virtual ActionHistory ActionHistory { get; set; }
    }

    // Сообщения об обновлениях

    public class NotificationList
    {
        public long RequestId { get; set; }
        public int ProcessId { get; set; }
        public DateTime TimeCreate { get; set; }
        public string OwnerName { get; set; }
        public string Message { get; set; }
        public string Comment { get; set; }
    }


    public class NotificationListParams
    {
        public DateTime? DateBegin { get; set; }
        public DateTime? DateEnd { get; set; }
        public string UserTabNum { get; set; }
        public string RoleName { get; set; }
        public string RolePodr { get; set; }
        public short? RoleIsContract { get; set; }
        /// <summary>
        /// isTop is an int switch, not a bool.
        /// </summary>
        public int isTop { get; set; }
    }

    // Количество не просмотренных заявок

    public class NotViewRequestCountParams
    {
        /// <summary>
        /// ProcessId is nullable here, unlike RequestListParams.ProcessId.
        /// </summary>
        public int? ProcessId { get; set; }
        public string UserTabNum { get; set; }
        public string RoleName { get; set; }
        public string RolePodr { get; set; }
        public short? RoleIsContract { get; set; }
        public int isOwn { get; set; }
    }

}
