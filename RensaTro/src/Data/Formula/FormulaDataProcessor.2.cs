/*
 * Loads formula palette entries from embedded plist resources into four category lists. The first
 * time the database has no groups, it also writes four default groups and their items. The single
 * instance's constructor fills itemsDic first, because NewItemByKey reads it to turn each key into
 * a model carrying its LaTeX text and an image name. Keys are sorted into the template, symbol,
 * Greek or function list by substring, in the order the order resource gives, and that order sets
 * each ItemIndex. GetFormulaGroupList later reads groups and item rows back from the database and
 * rebuilds the item models through the same NewItemByKey lookup.
 */
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL;
using ELLEDEX.DAL.Entity;
using ELLEDEX.Infrastructure.Log;
using PList;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RensaTro.Data.Formula
{
    public class FormulaDataProcessor
    {
        /// <summary>
        /// Created on the first GetInstance call and reused after that, so the plist resources are
        /// parsed and the database seeding check runs only once.
        /// </summary>
        private static FormulaDataProcessor instance;
        /// <summary>
        /// Key-to-LaTeX dictionary from latexList.plist. It stays null if that resource's root is
        /// not a dictionary or loading throws, and then NewItemByKey returns null for every key.
        /// </summary>
        private PListDict itemsDic;
        /// <summary>
        /// The four category lists are filled in the order set by latexListOrder.plist. The public
        /// properties below return these same list objects, not copies.
        /// </summary>
        private List<FormulaItemModel> templateItemModels = new List<FormulaItemModel>();
        private List<FormulaItemModel> symbolItemModels = new List<FormulaItemModel>();
        private List<FormulaItemModel> greekItemModels = new List<FormulaItemModel>();
        private List<FormulaItemModel> functionItemModels = new List<FormulaItemModel>();
        /// <summary>
        /// Maps each key in moveforList.plist to its integer value. Entries whose text does not
        /// parse as an int are left out.
        /// </summary>
        public Dictionary<string, int> MoveForInfo = new Dictionary<string, int>();

        private FormulaDataProcessor()
        {
            // InitOriginalData also runs loadGroupData, so building the instance can write to the
            // database.
            this.InitOriginalData();
            this.LoadMoveForInfo();
        }

        public static FormulaDataProcessor GetInstance()
        {
            if (instance == null)
            {
                instance = new FormulaDataProcessor();
            }
            return instance;
        }

        /// <summary>
        /// Reads every group, then that group's stored item rows. Each row's key is turned back
        /// into a model through NewItemByKey, and the row's index, identifier and group identifier
        /// are copied onto it. Rows whose key is not in itemsDic are dropped. The callback runs
        /// synchronously and receives the group list even when it is null or empty.
        /// </summary>
        public void GetFormulaGroupList(FormulaGroupsCallBack callBack)
        {
            var formulaGroups = new FormulaGroupRepository().GetAll();
            if (formulaGroups != null && formulaGroups.Any())
            {
                var repository = new FormulaItemRepository();

                formulaGroups.ForEach(obj =>
                {
                    var tables = repository.GetAllByGroupId(obj.Identifier);

                    var items = new List<FormulaItemModel>();
                    foreach (var item in tables)
                    {
                        // A fresh model is built from the resource each time, so LaTeX text and
                        // image name come from latexList.plist, not from the stored row.
                        var template = NewItemByKey(item.key);
                        if (template != null)
                        {
                            template.ItemIndex = item.itemindex;
                            template.Identifier = item.identifier;
                            template.GroupIdentifier = item.groupIdentifier;

                            items.Add(template);
                        }
                    }
                    if (items != null && items.Any())
                    {
                        // Items keep the order GetAllByGroupId returns. Their ItemIndex comes from
                        // the row, not from their position here.
                        obj.FormulaItemModels.AddRange(items);
                    }
                });
            }
            if (callBack != null)
            {
                callBack.Invoke(formulaGroups);
            }
        }


        public List<FormulaItemModel> TemplateItemModels => templateItemModels;

        public List<FormulaItemModel> SymbolItemModels => symbolItemModels;

        public List<FormulaItemModel> GreekItemModels => greekItemModels;

        public List<FormulaItemModel> FunctionItemModels => functionItemModels;

        /// <summary>
        /// Values are stored as plist strings and parsed with int.TryParse. For example, "3" gives
        /// 3 and "abc" is skipped. Any exception, such as a value that is not a string failing the
        /// cast, is logged. MoveForInfo then keeps the entries added before the failure.
        /// </summary>
        private void LoadMoveForInfo()
        {
            try
            {
                //加载移动指示相对量的字典
                string resPath = "RensaTro.Resource.Formula.moveforList.plist";

                Assembly asm = Assembly.GetExecutingAssembly();
                PListDict mPlistDic = (PListDict)(PListRoot.Load(asm.GetManifestResourceStream(resPath)).Root);
                foreach (var keyInfo in mPlistDic.Keys)
                {
                    if(int.TryParse(((PListString)mPlistDic[keyInfo]).Value,out int itemValue))
                    {
                        MoveForInfo.Add(keyInfo, itemValue);
                    }
                    
                }
                return;
            }
            catch (Exception exception)
            {
                Logger.LogException("解析公式符号MoveFor资源时出错:！", exception);
                return;
            }
        }

        /// <summary>
        /// Uses two resources: a dictionary from key to LaTeX, and an array giving the display
        /// order of keys. Only string entries of that array are used, and keys absent from the
        /// array never reach a category list. An exception before loadGroupData skips the seeding.
        /// </summary>
        private void InitOriginalData()
        {
            try
            {
                string itemsPath = "RensaTro.Resource.Formula.latexList.plist";
                string itemsOrderPath = "RensaTro.Resource.Formula.latexListOrder.plist";

                Assembly asm = Assembly.GetExecutingAssembly();

                if (PListRoot.Load(asm.GetManifestResourceStream(itemsPath)).Root is PListDict dic)
                {
                    itemsDic = dic;
                    if (PListRoot.Load(asm.GetManifestResourceStream(itemsOrderPath)).Root is PListArray array)
                    {
                        foreach (var item in array)
                        {
                            if (item is PListString str)
                            {
                                var key = str.Value;
                                loadOriginalItemByKey(key);
                            }
                        }
                    }
                }

                // Must run after the category lists are filled, because the seeding copies those
                // lists into database items.
                this.loadGroupData();
            }
            catch (Exception exception)
            {
                Logger.LogException("初始化公式符号数据时出错！", exception);
            }
        }

        /// <summary>
        /// The category is chosen by the first substring match, checked in the order template,
        /// symbol, greekAlphabet, function. Matching is case-sensitive, and keys matching none are
        /// dropped. For example, the keys "symbol_a", "template_x", "symbol_b" get indexes 0
        /// (symbols), 0 (templates) and 1 (symbols).
        /// </summary>
        private void loadOriginalItemByKey(string key)
        {
            if (itemsDic != null)
            {
                var formulaItemModel = NewItemByKey(key);

                if(formulaItemModel == null)
                {
                    return;
                }

                if (key.Contains("template"))
                {
                    // The count before adding is the new item's index, so each category numbers
                    // its items 0, 1, 2, and so on.
                    formulaItemModel.ItemIndex = TemplateItemModels.Count;
                    TemplateItemModels.Add(formulaItemModel);
                    return;
                }

                if (key.Contains("symbol"))
                {
                    formulaItemModel.ItemIndex = symbolItemModels.Count;
                    SymbolItemModels.Add(formulaItemModel);
                    return;
                }

                if (key.Contains("greekAlphabet"))
                {
                    formulaItemModel.ItemIndex = greekItemModels.Count;
                    GreekItemModels.Add(formulaItemModel);
                    return;
                }

                if (key.Contains("function"))
                {
                    formulaItemModel.ItemIndex = functionItemModels.Count;
                    FunctionItemModels.Add(formulaItemModel);
                    return;
                }
            }
        }

        public FormulaItemModel NewItemByKey(string key)
        {
            var dict = this.itemsDic;
            try
            {
                if (dict != null)
                {
                    var formulaItemModel = new FormulaItemModel();
                    var value = ((PListString)dict[key]).Value;
                    formulaItemModel.Latex = value;
                    formulaItemModel.Key = key;

                    string imgName = string.Format("{0}@2x.png", key);
                    formulaItemModel.SourceName = imgName;
                    return formulaItemModel;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// These identifiers name the four default groups. They are also written into each seeded
        /// item's GroupIdentifier, which links the items to their groups in the database.
        /// </summary>
        private static string kTemplateGroupIdentifier = "kTemplateGroupIdentifier";
        private static string kSymbolGroupIdentifier = "kSymbolGroupIdentifier";
        private static string kGreekGroupIdentifier = "kGreekGroupIdentifier";
        private static string kFunctionGroupIdentifier = "kFunctionGroupIdentifier";

        /// <summary>
        /// Seeds only when GetAll returns no groups, so existing stored groups and items are never
        /// changed. The four default groups get GroupIndex 0 to 3 and type Default.
        /// </summary>
        private void loadGroupData()
        {
            FormulaGroupRepository formulaGroupRepository = new FormulaGroupRepository();
            FormulaItemRepository formulaItemRepository = new FormulaItemRepository();

            var formulaGroupModels = formulaGroupRepository.GetAll();
            if (!formulaGroupModels.Any())
            {
                FormulaGroupModel group1 = new FormulaGroupModel();
                group1.Identifier = kTemplateGroupIdentifier;
                group1.Name = "常用模板";
                group1.GroupIndex = 0;
                group1.Type = FormulaGroupType.Default;

                FormulaGroupModel group2 = new FormulaGroupModel();
                group2.Identifier = kSymbolGroupIdentifier;
                group2.Name = "常用符号";
                group2.GroupIndex = 1;
                group2.Type = FormulaGroupType.Default;

                FormulaGroupModel group3 = new FormulaGroupModel();
                group3.Identifier = kGreekGroupIdentifier;
                group3.Name = "希腊字母";
                group3.GroupIndex = 2;
                group3.Type = FormulaGroupType.Default;

                FormulaGroupModel group4 = new FormulaGroupModel();
                group4.Identifier = kFunctionGroupIdentifier;
                group4.Name = "函数";
                group4.GroupIndex = 3;
                group4.Type = FormulaGroupType.Default;

                formulaGroupModels = new List<FormulaGroupModel>()
                {
                    group1,group2,group3,group4
                };


                // The loops change the same model objects held in the category lists. Those lists
                // therefore also receive the new GUID identifiers, the group identifier, and an
                // ItemIndex reset to the item's position.
                List<FormulaItemModel> formulaItemModels = new List<FormulaItemModel>();
                for (int j = 0; j < TemplateItemModels.Count; ++j)
                {
                    FormulaItemModel model = TemplateItemModels[j];

                    model.Identifier = Guid.NewGuid().ToString();
                    model.GroupIdentifier = kTemplateGroupIdentifier;
                    model.ItemIndex = j;

                    formulaItemModels.Add(model);
                }

                for (int j = 0; j < SymbolItemModels.Count; ++j)
                {
                    FormulaItemModel model = SymbolItemModels[j];

                    model.Identifier = Guid.NewGuid().ToString();
                    model.GroupIdentifier = kSymbolGroupIdentifier;
                    model.ItemIndex = j;

                    formulaItemModels.Add(model);
                }

                for (int j = 0; j < GreekItemModels.Count; ++j)
                {
                    FormulaItemModel model = GreekItemModels[j];

                    model.Identifier = Guid.NewGuid().ToString();
                    model.GroupIdentifier = kGreekGroupIdentifier;
                    model.ItemIndex = j;

                    formulaItemModels.Add(model);
                }

                for (int j = 0; j < FunctionItemModels.Count; ++j)
                {
                    FormulaItemModel model = FunctionItemModels[j];

                    model.Identifier = Guid.NewGuid().ToString();
                    model.GroupIdentifier = kFunctionGroupIdentifier;
                    model.ItemIndex = j;

                    formulaItemModels.Add(model);
                }

                // Groups and items are saved within one ExecuteTransaction call on the common
                // database. An exception reaches InitOriginalData's catch and is logged.
                TransactionManager transactionManager = new TransactionManager(DatabaseType.Common);
                transactionManager.ExecuteTransaction(() =>
                {
                    formulaGroupRepository.SaveToDatabase(formulaGroupModels);
                    formulaItemRepository.SaveToDatabase(formulaItemModels);
                });
            }
        }

        /// <summary>
        /// Receives the group list built by GetFormulaGroupList.
        /// </summary>
        public delegate void FormulaGroupsCallBack(List<FormulaGroupModel> formulaGroupModels);


    }
}
