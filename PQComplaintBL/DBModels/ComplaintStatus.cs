/*
 * Lookup table of complaint statuses, keyed by a code of at most five characters that
 * Complaint.statusCode references.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PQComplaintBL.DBModels;

[Table("ComplaintStatus", Schema = "PQ_ComplaintMgmt")]
public class ComplaintStatus
{
    [Key]
    [StringLength(5)]
    public string statusCode { get; set; }

    [StringLength(50)]
    public string status { get; set; }

    [StringLength(10)]
    public string? colorCode { get; set; }
}
