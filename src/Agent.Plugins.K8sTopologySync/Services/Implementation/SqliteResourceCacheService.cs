/*
 * Keeps a per-config SQLite cache of resources in sync with a freshly obtained list and reports
 * what changed. The public methods log a begin event, open a ResourceContext at the config's
 * database path, do their work inside one transaction, and log a completion event with counts. For
 * the sync methods, the obtained list is first staged in the ObtainedResources table. It is then
 * compared by Uid and Json against StoredResources, which are trimmed, updated and extended.
 * Finally the staging table is emptied before commit.
 */
using Agent.Plugins.K8sTopologySync.Extensions;
using Agent.Plugins.K8sTopologySync.Models;
using Agent.Plugins.K8sTopologySync.Models.Configs.Interfaces;
using Agent.Plugins.K8sTopologySync.Models.Resources;
using Agent.Plugins.K8sTopologySync.SqliteDbContext;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Agent.Plugins.K8sTopologySync.Services.Implementation
{
    public class SqliteResourceCacheService : IResourceCacheService
    {
        private readonly IEventLoggerSevice _logger;
        public SqliteResourceCacheService(IEventLoggerSevice logger)
        {
            _logger = logger;
        }


        /// <summary>
        /// Returns the stored rows that vanished under Missing and, under Existing, every stored
        /// row left after the sync. Example: stored {A, B:j2, D:j5} and obtained {B:j3, C, D:j5}
        /// give Missing [A] and Existing [B, C, D].
        /// </summary>
        public async Task<Dictionary<EntryType, List<Resource>>> UpdateAndReturnAll<TStored, TObtained>(
            IResourceCacheConfig config,
            List<Resource> resources)
            where TStored : Resource, new()
            where TObtained : Resource, new()
        {
            var eventsBeginTime = DateTime.Now;
            await _logger.SendLog(config, CommonLogEventGenerator.GetPrepareEventsBeginEvent(config));

            using var db = new ResourceContext<TStored, TObtained>(config.PrepareDbPath());
            var result = await UpdateAndReturnAllCore(db, resources);
            await _logger.SendLog(config, CommonLogEventGenerator.GetPrepareEventsCompleteEvent(config, eventsBeginTime, result[EntryType.Missing].Count, result[EntryType.Existing].Count));
            return result;
        }

        /// <summary>
        /// Same sync as UpdateAndReturnAll, but Existing holds only rows whose Json changed plus
        /// newly added rows. With stored {A, B:j2, D:j5} and obtained {B:j3, C, D:j5}, this gives
        /// Missing [A] and Existing [B, C], leaving out the unchanged D.
        /// </summary>
        public async Task<Dictionary<EntryType, List<Resource>>> UpdateAndReturnDif<TStored, TObtained>(
            IResourceCacheConfig config,
            List<Resource> resources)
            where TStored : Resource, new()
            where TObtained : Resource, new()
        {
            var eventsBeginTime = DateTime.Now;
            await _logger.SendLog(config, CommonLogEventGenerator.GetPrepareEventsBeginEvent(config));

            using var db = new ResourceContext<TStored, TObtained>(config.PrepareDbPath());
            var result = await UpdateAndReturnDifCore(db, resources);
            await _logger.SendLog(config, CommonLogEventGenerator.GetPrepareEventsCompleteEvent(config, eventsBeginTime, result[EntryType.Missing].Count, result[EntryType.Existing].Count));
            return result;
        }

        private async Task<Dictionary<EntryType, List<Resource>>> UpdateAndReturnAllCore<TStored, TObtained>(
            ResourceContext<TStored, TObtained> db,
            List<Resource> resources)
            where TStored : Resource, new()
            where TObtained : Resource, new()
        {
            // Every step below saves through this transaction, so if any step throws, the
            // transaction is disposed uncommitted and the staging rows and cache edits roll back
            // together.
            using var transaction = db.Database.BeginTransaction();
            await InsertObtainedResources(db, resources);

            var result = new Dictionary<EntryType, List<Resource>>()
            {
              { EntryType.Missing, new() },
              { EntryType.Existing, new() }
            };

            result[EntryType.Missing].AddRange(await GetMissingResourcesAndRemove(db));
            await GetChangedResourcesAndUpdate(db);
            await GetNewResourcesAndInsert(db);
            // Runs after the inserts have been saved, so the query reads the full updated cache,
            // including unchanged rows.
            result[EntryType.Existing].AddRange(db.StoredResources.MapTo<Resource>());

            // The staging table name is read from the EF model for TObtained. Clearing it before
            // commit leaves the table empty for the next run against the same database.
            var table = db.Model.FindEntityType(typeof(TObtained)).GetTableName();
            await db.Database.ExecuteSqlRawAsync($"Delete From {table}");
            await db.SaveChangesAsync();

            transaction.Commit();

            return result;
        }

        private async Task<Dictionary<EntryType, List<Resource>>> UpdateAndReturnDifCore<TStored, TObtained>(
           ResourceContext<TStored, TObtained> db,
           List<Resource> resources)
           where TStored : Resource, new()
           where TObtained : Resource, new()
        {
            using var transaction = db.Database.BeginTransaction();
            await InsertObtainedResources(db, resources);

            var result = new Dictionary<EntryType, List<Resource>>()
            {
              { EntryType.Missing, new() },
              { EntryType.Existing, new() }
            };

            result[EntryType.Missing].AddRange(await GetMissingResourcesAndRemove(db));
            result[EntryType.Existing].AddRange(await GetChangedResourcesAndUpdate(db));
            result[EntryType.Existing].AddRange(await GetNewResourcesAndInsert(db));

            var table = db.Model.FindEntityType(typeof(TObtained)).GetTableName();
            await db.Database.ExecuteSqlRawAsync($"Delete From {table}");
            await db.SaveChangesAsync();

            transaction.Commit();

            return result;
        }

        /// <summary>
        /// Stages the incoming list as TObtained rows so the later comparisons can run as queries
        /// against the database instead of in memory.
        /// </summary>
        private async Task InsertObtainedResources<TStored, TObtained>(
            ResourceContext<TStored, TObtained> db,
            List<Resource> resources)
            where TStored : Resource, new()
            where TObtained : Resource, new()
        {
            var obtainedResources = resources.MapTo<TObtained>();
            await db.ObtainedResources.AddRangeAsync(obtainedResources);
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Missing means a stored Uid with no matching staged Uid. These rows are deleted from the
        /// cache and returned as plain Resource objects. If the obtained list is empty, every
        /// stored row counts as missing.
        /// </summary>
        private async Task<List<Resource>> GetMissingResourcesAndRemove<TStored, TObtained>(
            ResourceContext<TStored, TObtained> db)
            where TStored : Resource, new()
            where TObtained : Resource, new()
        {
            // This stays an IQueryable, so Contains becomes a subquery in the SQL rather than
            // loading the Uids into memory.
            var obtainedResourceIds = db.ObtainedResources.Select(p => p.Uid).Distinct();

            var missingResources = await db.StoredResources.Where(p => !obtainedResourceIds.Contains(p.Uid)).ToListAsync();
            db.RemoveRange(missingResources);
            await db.SaveChangesAsync();
            return missingResources.MapTo<Resource>();
        }

        /// <summary>
        /// New means a staged Uid that has no stored row yet. Those rows are copied into
        /// StoredResources as TStored and returned.
        /// </summary>
        private async Task<List<Resource>> GetNewResourcesAndInsert<TStored, TObtained>(
            ResourceContext<TStored, TObtained> db)
            where TStored : Resource, new()
            where TObtained : Resource, new()
        {
            var storedResourceIds = db.StoredResources.Select(p => p.Uid).Distinct();
            var newResources = await db.ObtainedResources.Where(p => !storedResourceIds.Contains(p.Uid)).ToListAsync();
            db.StoredResources.AddRange(newResources.MapTo<TStored>());
            await db.SaveChangesAsync();
            return newResources.MapTo<Resource>();
        }

        /// <summary>
        /// Inner-joins stored and staged rows on Uid and keeps only pairs whose Json text differs.
        /// Rows with identical Json are neither updated nor returned.
        /// </summary>
        private async Task<List<Resource>> GetChangedResourcesAndUpdate<TStored, TObtained>(
            ResourceContext<TStored, TObtained> db)
            where TStored : Resource, new()
            where TObtained : Resource, new()
        {
            var join = db.StoredResources
                .Join(db.ObtainedResources, storedResource => storedResource.Uid, obtainedResource => obtainedResource.Uid, (storedResource, obtainedResource) => new { StoredResource = storedResource, ObtainedResource = obtainedResource })
                .Where(x => x.ObtainedResource.Json != x.StoredResource.Json)
                ;

            // Builds new TStored instances carrying the stored Uid and the obtained Json.
            // UpdateRange then marks them modified by key, so the stored Json is overwritten
            // without loading the stored entities first.
            var changedStoredResources = await join
                .Select(x =>
                new TStored
                {
                    Uid = x.StoredResource.Uid,
                    Json = x.ObtainedResource.Json
                })
                .ToListAsync();

            db.StoredResources.UpdateRange(changedStoredResources);
            // Drops the matched staging rows for changed resources. Because their Uids are already
            // in StoredResources, this does not change what GetNewResourcesAndInsert finds
            // afterwards.
            db.ObtainedResources.RemoveRange(join.Select(x => x.ObtainedResource));
            await db.SaveChangesAsync();
            return changedStoredResources.MapTo<Resource>();
        }


        /// <summary>
        /// Writes the given resources straight into StoredResources through UpdateRange, with no
        /// staging or comparison. The completion log reports zero missing and the list length as
        /// existing.
        /// </summary>
        public async Task Update<TStored, TObtained>(
            IResourceCacheConfig config,
            List<Resource> resources)
            where TStored : Resource, new()
            where TObtained : Resource, new()
        {
            var eventsBeginTime = DateTime.Now;
            await _logger.SendLog(config, CommonLogEventGenerator.GetPrepareEventsBeginEvent(config));

            using var db = new ResourceContext<TStored, TObtained>(config.PrepareDbPath());
            using var transaction = db.Database.BeginTransaction();
            var storedResources = resources.MapTo<TStored>();
            db.StoredResources.UpdateRange(storedResources);
            await db.SaveChangesAsync();
            transaction.Commit();
            await _logger.SendLog(config, CommonLogEventGenerator.GetPrepareEventsCompleteEvent(config, eventsBeginTime, 0, storedResources.Count));
        }

        /// <summary>
        /// Removes the stored rows selected by the Uid filter below in one transaction and logs how
        /// many were removed as the missing count.
        /// </summary>
        public async Task Delete<TStored, TObtained>(
            IResourceCacheConfig config,
            List<Guid> resourcesUids)
            where TStored : Resource, new()
            where TObtained : Resource, new()
        {
            var eventsBeginTime = DateTime.Now;
            await _logger.SendLog(config, CommonLogEventGenerator.GetPrepareEventsBeginEvent(config));

            using var db = new ResourceContext<TStored, TObtained>(config.PrepareDbPath());
            using var transaction = db.Database.BeginTransaction();
            var storedResources = db.StoredResources.Where(p => !resourcesUids.Contains(p.Uid));
            // The count runs as its own query before removal, so the logged number is taken from
            // the same filter that RemoveRange enumerates next.
            var deleteCount = storedResources.Count();
            db.RemoveRange(storedResources);
            await db.SaveChangesAsync();
            transaction.Commit();
            await _logger.SendLog(config, CommonLogEventGenerator.GetPrepareEventsCompleteEvent(config, eventsBeginTime, deleteCount, 0 ));
        }
    }
}
