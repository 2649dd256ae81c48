using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Optimizer.Infrastructure.Contracts.Services
{
    /// <summary>
    /// Keeps rows of the table types in a local database; a table is named after its row type.
    /// </summary>
    public interface ILocalDataStorageService
    {
        IEnumerable<TEntity> GetAll<TEntity>() where TEntity : class, new();

        IEnumerable<TEntity> FindMatchingEntities<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : class;

        bool Delete<TEntity>(object key) where TEntity : class;

        bool Insert<TEntity>(TEntity entity) where TEntity : class;
    }
}
