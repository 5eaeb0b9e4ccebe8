/*
 * Contract for saving pending changes, with a separate save for checker approval, and for opening
 * EF Core transactions in either synchronous or asynchronous form.
 */
using Microsoft.EntityFrameworkCore.Storage;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PQComplaintBL.Interfaces
{
    public interface IUnitOfWork
    {
        Task<int> SaveChangesAsync();
        IDbContextTransaction BeginTransaction();
        Task<IDbContextTransaction> BeginTransactionAsync();
        Task<int> SaveChangesCheckerApprovalAsync();
    }
}
