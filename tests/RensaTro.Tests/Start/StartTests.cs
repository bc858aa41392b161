using System;
using System.Linq;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Data;
using RensaTro.Data.Sync;
using Xunit;

namespace RensaTro.Tests.Start
{
    public class StartTests
    {
        public StartTests() { TestData.Init(); }

        /// <summary>
        /// App.loadData below its windows (UserAccountHelper.Initialize reads the cached user
        /// through the UI layer): the account's store, sync held while it is read, image caches
        /// for the account, sync on again. Returns the root map the read gave.
        /// </summary>
        private static MapModel LoadData()
        {
            DataAccount.UpdateAccount();
            FileSyncManager.GetInstance().SyncDisable();
            MapModel loaded = null;
            DataInstanceManager.GetInstance().InitDataFromDataBase(rootMap =>
            {
                ImageCacheMg.GetInstance().InitImageCachesForCurrentAccount(rootMap);
                FileSyncManager.GetInstance().SyncEnable();
                loaded = rootMap;
            }).Wait();
            return loaded;
        }

        [Fact]
        public void FirstStartCreatesTheRootFolderWithItsDefaultMapAndTheNextStartLoadsIt()
        {
            // a new account has its own empty store, as a first start has
            ELLEDEX.Constant.UserAccount.Account = "start-" + Guid.NewGuid().ToString("N");
            try
            {
                Assert.Null(LoadData());
                Assert.True(FileSyncManager.GetInstance().IsSyncEnabled());

                // App.ShowDefaultMapModel, then loadData again
                MapModel created = null;
                bool finished = false;
                DataInstanceManager.DataTransactionChangeAction(delegate ()
                {
                    MapRepository mapRepository = new MapRepository(DatabaseType.LOCAL);
                    created = mapRepository.CreateRootMapWithDefaultChild(20, PageLayoutType.CENTER, MMLineType.NONE);
                }, delegate (bool ok) { finished = ok; }, firstInitDataBase: false);
                Assert.True(finished);
                var root = LoadData();
                Assert.Equal(MapModel.DefaultRootFileID, root.identifier);
                var map = root.ChildFileModels.Single();
                Assert.Equal(20, map.SkinIndex);
                Assert.NotNull(map.RootNodeModel);

                // the second start reads the same store back
                var again = LoadData().ChildFileModels.Single();
                Assert.Equal(map.identifier, again.identifier);
                Assert.Equal(map.RootNodeModel.identifier, again.RootNodeModel.identifier);
            }
            finally
            {
                ELLEDEX.Constant.UserAccount.Account = "";
                DataAccount.UpdateAccount();
            }
        }
    }
}
