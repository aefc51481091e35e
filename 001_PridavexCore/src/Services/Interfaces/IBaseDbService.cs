/*
 * Generic data access over entity types. It can query with an optional predicate, get by key, find
 * one match, count, insert, update and delete.
 */
using System.Linq.Expressions;

namespace Pridavex.Core.Services.Interfaces;

public interface IBaseDbService
{
    List<T> GetItems<T>(Expression<Func<T, bool>> predicate = null) where T : class, new();

    T Get<T>(object id) where T : class, new();

    void Insert<T>(T item);

    void Update<T>(T item);

    void UpdateAll<T>(IEnumerable<T> items) where T : class, new();

    T Find<T>(Expression<Func<T, bool>> predicate) where T : class, new();

    void Delete<T>(T item);

    int Count<T>(Expression<Func<T, bool>> predicate = null) where T : class, new();
}
