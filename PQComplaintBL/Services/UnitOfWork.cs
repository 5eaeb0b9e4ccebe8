using Microsoft.EntityFrameworkCore.Storage;
using PQComplaintBL.DBModels;
using PQComplaintBL.Interfaces;

namespace PQComplaintBL.Services
{
    /// <summary>
    /// Commits and transactions over the request's PQComplaintDbContext.
    /// </summary>
    public class UnitOfWork : IUnitOfWork
    {
        private readonly PQComplaintDbContext _dbContext;

        public UnitOfWork(PQComplaintDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public Task<int> SaveChangesAsync() => _dbContext.SaveChangesAsync();

        public IDbContextTransaction BeginTransaction() => _dbContext.Database.BeginTransaction();

        public Task<IDbContextTransaction> BeginTransactionAsync() => _dbContext.Database.BeginTransactionAsync();

        /// <summary>
        /// Approved changes are saved through the same context.
        /// </summary>
        public Task<int> SaveChangesCheckerApprovalAsync() => _dbContext.SaveChangesAsync();
    }
}
