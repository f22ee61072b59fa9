/*
 * Data classes for the signed-in user and their employment records. User holds identity data plus
 * a list of Person jobs and the user's role bindings; each Person may list Family members with
 * birth certificates. UserAD is a separate directory profile shape. The classes inside the region
 * cover roles, role bindings by tab number, and substitutes per process.
 */
using System;
using System.Collections.Generic;

#nullable enable
namespace lk.Models.Employer
{
    public class User {
        /// <summary>
        /// Starting Jobs and TabNumInRoles as empty lists lets Backend.IsBoss call Jobs.Where on a
        /// new User without a null check; a null assigned later through the setter would still make
        /// it throw.
        /// </summary>
        public User() {
            Jobs = new List<Person>();
            TabNumInRoles = new List<TabNumInRoles>();
            
        }
        public string? Login { get; set; }
        public string? FIO { get; set; }
        /// <summary>
        /// Backend.LoginFromEmail takes the part before the first '@' of this address; with no '@'
        /// the whole address is returned.
        /// </summary>
        public string? EMail { get; set; }
        public string? TabNumber { get; set; }
        public string? Post { get; set; }
        public string? SNILS { get; set; }
        public string? PasswordHash { get; set; }

        public List<Person> Jobs { get; set; }
        public List<TabNumInRoles> TabNumInRoles { get; set; }
    }

    public class Person
    {
        public string? Source { get; set; }
        public string? Error { get; set; }
        public string? PerNR { get; set; }
        public string? FIO { get; set; }
        public string? Gender { get; set; }
        /// <summary>
        /// Dates here are strings, not DateTime, so this type does not check that they hold valid
        /// dates.
        /// </summary>
        public string? BirthDate { get; set; }
        public string? PSeria { get; set; }
        public string? PNumber { get; set; }
        public string? PVydan { get; set; }
        public string? PVDate { get; set; }
        public string? Passport { get; set; }
        public string? INN { get; set; }
        public string? SNILS { get; set; }
        public string? MaritalStatus { get; set; }
        public string? Address { get; set; }
        public string? PhoneMobile { get; set; }
        public string? PhoneHome { get; set; }
        public string? PhoneWork { get; set; }
        public string? EMailWork { get; set; }
        public string? EMailPers { get; set; }
        public string? EducationVid { get; set; }
        public string? Institution { get; set; }
        public string? Profession { get; set; }
        public string? GraduationDate { get; set; }
        public string? EducationDoc { get; set; }
        public string? Post { get; set; }
        public string? PodrCode { get; set; }
        public string? PodrName { get; set; }
        public string? PodrNameFull { get; set; }
        public string? PodrId { get; set; }
        public string? Boss { get; set; }
        public string? BossPerNR { get; set; }
        /// <summary>
        /// Non-nullable; Backend.IsBoss reports true when at least one job in User.Jobs has this
        /// set, and false for an empty list.
        /// </summary>
        public bool IsBoss { get; set; }
        public string? TDVid { get; set; }
        public string? TDNumber { get; set; }
        public string? TDDate { get; set; }
        public string? TDTerm { get; set; }
        /// <summary>
        /// IsContract is a non-nullable short here, while the role, access and filter classes use
        /// short?.
        /// </summary>
        public short IsContract { get; set; }

        /// <summary>
        /// Unlike User's lists, Family is not initialised by a constructor and is null until set.
        /// </summary>
        public List<Family> Family { get; set; }

    }

    public class Family
    {
        public string? FIO { get; set; }
        public string? Relation { get; set; }
        public string? BirthDate { get; set; }
        public BirthCertificate? BirthCertificate { get; set; }
    }

    public class BirthCertificate
    {
        public string? BSeria { get; set; }
        public string? BNumber { get; set; }
        public string? BVDate { get; set; }
    }

    public class UserAD
    {
        public string? Id { get; set; }
        public string? TabNum { get; set; }
        public string? FIO { get; set; }
        public string? Phone { get; set; }
        public string? EMail { get; set; }
        public string? Title { get; set; }
        public string? Department { get; set; }
        public string? Company { get; set; }
        public string? OfficeName { get; set; }
        /// <summary>
        /// The avatar image, if any, is held as raw bytes.
        /// </summary>
        public byte[]? Avatar { get; set; }
    }

    #region Начитываем вручную
    public class Roles
    {
        public int Id { get; set; }
        /// <summary>
        /// Under #nullable enable these strings are declared non-nullable but have no initialiser,
        /// so they are null until set.
        /// </summary>
        public string Name { get; set; }
        public string Caption { get; set; }

        public virtual ICollection<TabNumInRoles> TabNumInRoles { get; set; }
        public virtual ICollection<AbsenceTypeStages> AbsenceTypeStages { get; set; }
        public virtual ICollection<AbsenceRequestStages> AbsenceRequestStages { get; set; }
        public virtual ICollection<RequestAccess> RequestAccess { get; set; }
        public virtual ICollection<NegotiationStages> NegotiationStages { get; set; }
    }

    public class TabNumInRoles
    {
        /// <summary>
        /// Binds one tab number to a role, optionally limited to a Podr and an IsContract value;
        /// the same three parts appear in RequestAccess and Notifications.
        /// </summary>
        public string TabNum { get; set; }
        public int RoleId { get; set; }
        public string Podr { get; set; }
        public short? IsContract { get; set; }

        public virtual Roles Role { get; set; }
    }

    public class TabNumSubstitute
    {
        public int Id { get; set; }
        public string TabNum { get; set; }
        public int ProcessId { get; set; }
        public string SubstituteName { get; set; }
        public string SubstituteTabNum { get; set; }
        /// <summary>
        /// Both ends of the substitution period are nullable, so either may be absent.
        /// </summary>
        public DateTime? DateBegin { get; set; }
        public DateTime? DateEnd { get; set; }

        public DateTime? TimeCreate { get; set; }
        public DateTime? TimeUpdate { get; set; }
        public DateTime? TimeDelete { get; set; }
    }

    public class TabNumSubstituteRequest
    {
        public string TabNum { get; set; }

        /// <summary>
        /// Groups all substitutes for one TabNum.
        /// </summary>
        public List<TabNumSubstitute> Substitutes { get; set; }
    }
    #endregion
}
