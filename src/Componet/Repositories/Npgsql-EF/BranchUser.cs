/*
 * Provides data access for BranchUser rows, keyed by branch id and user id, on top of an Entity
 * Framework DbSet. Query composes optional filters against the database, while QueryAdded applies
 * the same filters to the entities that Context.Added returns. Find, FindAdded and FindAll build
 * on these, and FindOrCreate and CreateOrUpdate go through FindAll to reuse a match or add a new
 * entry. Add, Remove and their range forms only change the DbSet, and nothing here saves the
 * context.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories.EntityFramework;

using Common.Extensions;

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories
{
	/// <summary>
	/// Repository BranchUser
	/// </summary>
	public class BranchUserRepository : Sellerix.DAL.Repositories.BaseRepository<BranchUser>, IBranchUserRepository
	{
		public bool Any(int branchId, long userId) => Query(branchId, userId).Any();
		/// <summary>
		/// A null token becomes CancellationToken.None, so callers may omit it; every async method
		/// here follows the same pattern.
		/// </summary>
		public Task<bool> AnyAsync(int branchId, long userId, CancellationToken? cancellationToken = default) => Query(branchId, userId).AnyAsync(cancellationToken ?? CancellationToken.None);
		public bool AnyAdded(int branchId, long userId) => QueryAdded(branchId, userId).Any();
		public int Count(int branchId, long userId) => Query(branchId, userId).Count();
		public Task<int> CountAsync(int branchId, long userId, CancellationToken? cancellationToken = default) => Query(branchId, userId).CountAsync(cancellationToken ?? CancellationToken.None);

		public int Count() => Query().Count();
		public Task<int> CountAsync(CancellationToken? cancellationToken = default) => Query().CountAsync(cancellationToken ?? CancellationToken.None);

		public BranchUser Add(BranchUser entry) => DbSet.Add(entry);
		public void AddRange(IEnumerable<BranchUser> entries) => DbSet.AddRange(entries);

		public BranchUser Create(int created, Branch branch = default) => Add(new BranchUser(created, branch));
		public BranchUser CreateDefault() => Add(new BranchUser());
		public BranchUser CreateOrUpdate(int branchId, long userId, int? created = default, Branch branch = default)
		{
			var entry = FindOrCreate(branchId, userId);
			entry.Update(created, branch);
			return entry;
		}

		public BranchUser Find(int branchId, long userId) => Query(branchId, userId).FirstOrDefault();
		public Task<BranchUser> FindAsync(int branchId, long userId, CancellationToken? cancellationToken = default) => Query(branchId, userId).FirstOrDefaultAsync(cancellationToken ?? CancellationToken.None);
		public BranchUser FindAdded(int branchId, long userId) => QueryAdded(branchId, userId).FirstOrDefault();
		/// <summary>
		/// Matches from QueryAdded are checked before the database, so a matching entry from
		/// Context.Added is returned ahead of any row that Find would yield.
		/// </summary>
		public BranchUser FindAll(int branchId, long userId) => FindAdded(branchId, userId) ?? Find(branchId, userId);
		/// <summary>
		/// When neither source matches, a blank BranchUser is added to the DbSet, and branchId and
		/// userId are not passed to it here.
		/// </summary>
		public BranchUser FindOrCreate(int branchId, long userId) => FindAll(branchId, userId) ?? CreateDefault();

		/// <summary>
		/// Each filter left null is skipped, so Query() with no arguments covers the whole set, and
		/// the filters combine with AND. For example, Query(3, 7) keeps rows with BranchId 3 and
		/// UserId 7.
		/// </summary>
		public IQueryable<BranchUser> Query(int? branchId = default, long? userId = default, int? created = default)
		{
			var dbSet = (IQueryable<BranchUser>)DbSet;
			if(branchId.HasValue)
				dbSet = dbSet.Where(entry => entry.BranchId == branchId.Value);

			if(userId.HasValue)
				dbSet = dbSet.Where(entry => entry.UserId == userId.Value);

			if(created.HasValue)
				dbSet = dbSet.Where(entry => entry.Created == created.Value);

			return dbSet;
		}

		/// <summary>
		/// Uses the same filters as Query, but they are applied in memory to the entities from
		/// Context.Added instead of being sent to the database.
		/// </summary>
		public IEnumerable<BranchUser> QueryAdded(int? branchId = default, long? userId = default, int? created = default)
		{
			var dbSet = Context.Added<BranchUser>().Select((entry) => entry.Entity);
			if(branchId.HasValue)
				dbSet = dbSet.Where((entry) => entry.BranchId == branchId.Value);

			if(userId.HasValue)
				dbSet = dbSet.Where((entry) => entry.UserId == userId.Value);

			if(created.HasValue)
				dbSet = dbSet.Where((entry) => entry.Created == created.Value);

			return dbSet;
		}

		/// <summary>
		/// If no row matches, Find yields null, and the overload below then returns null without
		/// touching the DbSet.
		/// </summary>
		public BranchUser Remove(int branchId, long userId)
		{
			var entry = Find(branchId, userId);
			return Remove(entry);
		}
		public BranchUser Remove(BranchUser entry)
		{
			if(entry == null)
				return null;

			return DbSet.Remove(entry);
		}
		/// <summary>
		/// A null sequence returns null instead of calling RemoveRange.
		/// </summary>
		public IEnumerable<BranchUser> Remove(IEnumerable<BranchUser> entries)
		{
			if(entries == null)
				return null;

			return DbSet.RemoveRange(entries);
		}

	}
}
