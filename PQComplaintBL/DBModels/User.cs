/*
 * Entity for one row of PQ_Config.USER, with each property mapped to a column of the same name. It
 * holds identity, contact, organization, role and password-state fields. No navigations are
 * declared, so related rows are reached by matching ID values in queries.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PQComplaintBL.DBModels
{
    [Table("USER", Schema = "PQ_Config")]
    public class User
    {
        /// <summary>
        /// String primary key. EF generates no value for it, so each new user needs one assigned.
        /// </summary>
        [Key]
        [Column("USER_ID")]
        public string USER_ID { get; set; }

        /// <summary>
        /// NAME, MOBILE_NUMBER, FIRST_NAME, EMPLOYEE_ID, LAST_MODIFICATION_DATETIME,
        /// LAST_LOGIN_DATETIME, STATUS, PASSWORD_CHANGE_DATE and IS_MULTI_USER are declared without
        /// ?, so with nullable reference types on, EF Core maps them as required.
        /// </summary>
        [Column("NAME")]
        public string NAME { get; set; }

        [Column("PASSWORD")]
        public string? PASSWORD { get; set; }

        [Column("MOBILE_NUMBER")]
        public string MOBILE_NUMBER { get; set; }

        [Column("EMAIL1")]
        public string? EMAIL1 { get; set; }

        [Column("EMAIL2")]
        public string? EMAIL2 { get; set; }

        [Column("COUNTRY_CODE")]
        public string? COUNTRY_CODE { get; set; }

        [Column("ADDRESS")]
        public string? ADDRESS { get; set; }

        [Column("FIRST_NAME")]
        public string FIRST_NAME { get; set; }

        [Column("MIDDLE_NAME")]
        public string? MIDDLE_NAME { get; set; }

        [Column("LAST_NAME")]
        public string? LAST_NAME { get; set; }

        [Column("COMMENTS")]
        public string? COMMENTS { get; set; }

        /// <summary>
        /// Matches RolePermission.ROLE_ID by value only. It is nullable, so a user with no role has
        /// no permission rows to join.
        /// </summary>
        [Column("ROLE_ID")]
        public string? ROLE_ID { get; set; }

        [Column("CNIC")]
        public string? CNIC { get; set; }

        [Column("EMPLOYEE_ID")]
        public string EMPLOYEE_ID { get; set; }

        [Column("ACTIVE")]
        public string? ACTIVE { get; set; }

        [Column("CREATEDBY")]
        public string? CREATEDBY { get; set; }

        /// <summary>
        /// This and the other date-time columns are strings, so EF converts nothing. Ordering or
        /// comparing them compares text, which matches time order only when every value uses one
        /// fixed format with the largest unit first.
        /// </summary>
        [Column("CREATION_DATETIME")]
        public string? CREATION_DATETIME { get; set; }

        [Column("LAST_MODIFIEDBY")]
        public string? LAST_MODIFIEDBY { get; set; }

        [Column("LAST_MODIFICATION_DATETIME")]
        public string LAST_MODIFICATION_DATETIME { get; set; }

        [Column("LAST_LOGIN_DATETIME")]
        public string LAST_LOGIN_DATETIME { get; set; }

        [Column("STATUS")]
        public string STATUS { get; set; }

        [Column("PASSWORD_STATUS")]
        public int? PASSWORD_STATUS { get; set; }

        [Column("PASSWORD_CHANGE_DATE")]
        public string PASSWORD_CHANGE_DATE { get; set; }

        [Column("CHANGE_ATTEMPTS_TODAY")]
        public int? CHANGE_ATTEMPTS_TODAY { get; set; }

        [Column("TEMPLATE_ID")]
        public int? TEMPLATE_ID { get; set; }

        [Column("IS_MULTI_USER")]
        public string IS_MULTI_USER { get; set; }

        [Column("CHANGED_BY")]
        public string? CHANGED_BY { get; set; }

        /// <summary>
        /// IS_DELETED is a nullable int while ACTIVE is a string, so a filter on IS_DELETED needs
        /// an int and a filter on ACTIVE needs a text literal.
        /// </summary>
        [Column("IS_DELETED")]
        public int? IS_DELETED { get; set; }

        [Column("ORGANIZATION")]
        public string? ORGANIZATION { get; set; }

        [Column("DEPARTMENT")]
        public string? DEPARTMENT { get; set; }

        [Column("OFFICE_ADDRESS")]
        public string? OFFICE_ADDRESS { get; set; }

        [Column("OFFICE_PHONE")]
        public string? OFFICE_PHONE { get; set; }

        [Column("CHECKER_PENDING")]
        public int? CHECKER_PENDING { get; set; }

        [Column("CHECKER_REQUEST_ID")]
        public string? CHECKER_REQUEST_ID { get; set; }

        [Column("PENDING_OPERATION")]
        public string? PENDING_OPERATION { get; set; }

        [Column("PASSWORD_HASHING_ALGORITHM")]
        public string? PASSWORD_HASHING_ALGORITHM { get; set; }

        [Column("IS_DEFAULT")]
        public int? IS_DEFAULT { get; set; }

        [Column("LANGUAGE_CODE")]
        public string? LANGUAGE_CODE { get; set; }

        [Column("USER_TYPE")]
        public string? USER_TYPE { get; set; }

        [Column("DOMAIN_GROUP")]
        public string? DOMAIN_GROUP { get; set; }
        [Column("BUSINESSUNIT")]
        public string? BUSINESSUNIT { get; set; }
    }
}
