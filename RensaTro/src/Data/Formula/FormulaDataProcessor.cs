/*
 * Builds the formula palette's item models from embedded plist resources and keeps them in step
 * with the groups stored in the database. On the first GetInstance call, the constructor reads
 * latexList.plist into itemsDic. It then walks latexListOrder.plist to fill the four category
 * lists in resource order, seeds or patches the group and item tables, and finally loads
 * moveforList.plist into MoveForInfo. NewItemByKey is the factory for every model built here, so
 * each model takes its LaTeX text and image name from itemsDic by key. Category membership comes
 * only from substrings of the key, checked in the order template, symbol, greekAlphabet, function.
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
        /// Created lazily by GetInstance; the constructor does all resource and database loading,
        /// so the first call carries that cost.
        /// </summary>
        private static FormulaDataProcessor instance;

        /// <summary>
        /// Key-to-LaTeX lookup read by NewItemByKey; it stays null if latexList.plist does not
        /// parse to a dictionary, and then NewItemByKey returns null for every key.
        /// </summary>
        private PList.PListDict itemsDic; //plist文件里面的所有公式符号

        /// <summary>
        /// Filled in latexListOrder.plist order by loadOriginalItemByKey. Each property hands out
        /// its list instance, so callers see the Identifier and GroupIdentifier that loadGroupData
        /// writes into these models when seeding.
        /// </summary>
        private List<FormulaItemModel> templateItemModels = new List<FormulaItemModel>();
        public List<FormulaItemModel> TemplateItemModels => templateItemModels;

        private List<FormulaItemModel> symbolItemModels = new List<FormulaItemModel>();
        public List<FormulaItemModel> SymbolItemModels => symbolItemModels;

        private List<FormulaItemModel> greekItemModels = new List<FormulaItemModel>();
        public List<FormulaItemModel> GreekItemModels => greekItemModels;

        private List<FormulaItemModel> functionItemModels = new List<FormulaItemModel>();
        public List<FormulaItemModel> FunctionItemModels => functionItemModels;

        /// <summary>
        /// These four values are both the Identifier of the default groups saved to the database
        /// and the result of getGroupIdentifier, so stored rows and key-based lookup only line up
        /// while the two uses stay equal.
        /// </summary>
        private static string kTemplateGroupIdentifier = "kTemplateGroupIdentifier"; // 常用模板
        private static string kSymbolGroupIdentifier = "kSymbolGroupIdentifier"; // 常用符号
        private static string kGreekGroupIdentifier = "kGreekGroupIdentifier"; // 希腊字母
        private static string kFunctionGroupIdentifier = "kFunctionGroupIdentifier"; // 函数

        /// <summary>
        /// Maps each moveforList.plist key to its integer value; entries whose value is not an
        /// integer string are left out.
        /// </summary>
        public Dictionary<string, int> MoveForInfo = new Dictionary<string, int>();

        /// <summary>
        /// InitOriginalData runs first and LoadMoveForInfo second; each catches and logs its own
        /// exceptions, so construction itself does not throw.
        /// </summary>
        private FormulaDataProcessor()
        {
            InitOriginalData();
            LoadMoveForInfo();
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
        /// Reads the saved groups, attaches the items stored for each one, and passes the list to
        /// callBack synchronously. Each stored row is rebuilt through NewItemByKey, so LaTeX and
        /// image come from the plist while index, identifier and group come from the row. Rows
        /// whose key no longer resolves are dropped. The callback runs even when there are no
        /// groups and receives whatever GetAll returned.
        /// </summary>
        public void GetFormulaGroupList(FormulaGroupsCallBack callBack)
        {
            List<FormulaGroupModel> formulaGroupModels = new FormulaGroupRepository().GetAll();
            if (formulaGroupModels != null && formulaGroupModels.Any())
            {
                FormulaItemRepository itemRepository = new FormulaItemRepository();

                formulaGroupModels.ForEach(obj =>
                {
                    var itemList = itemRepository.GetAllByGroupId(obj.Identifier);

                    List<FormulaItemModel> formulaItemModels = new List<FormulaItemModel>();
                    foreach(var item in itemList)
                    {
                        var model = NewItemByKey(item.key);
                        if(model != null)
                        {
                            model.ItemIndex = item.itemindex;
                            model.Identifier = item.identifier;
                            model.GroupIdentifier = item.groupIdentifier;
                            formulaItemModels.Add(model);
                        }
                        
                    }
                    if (formulaItemModels != null && formulaItemModels.Any())
                    {
                        obj.FormulaItemModels.AddRange(formulaItemModels);
                    }
                });
            }

            if(callBack != null)
            {
                callBack(formulaGroupModels);
            }
        }

        /// <summary>
        /// 读取移动辅助信息
        /// </summary>
        void LoadMoveForInfo()
        {
            // A failure partway through, such as a value that is not a PListString, ends the loop
            // but keeps the entries already added.
            try
            {
                string MoveForInfoPath = "RensaTro.Resource.Formula.moveforList.plist";

                Assembly assembly = Assembly.GetExecutingAssembly();
                PList.PListRoot root = PList.PListRoot.Load(assembly.GetManifestResourceStream(MoveForInfoPath));
                PListDict dict = (PListDict)root.Root;
                foreach (string key in dict.Keys)
                {
                    if (int.TryParse((dict[key] as PListString).Value, out var move))
                    {
                        MoveForInfo.Add(key, move);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("解析公式符号MoveFor资源时出错:！", ex);
            }
        }

        void InitOriginalData()
        {
            // Any exception here, from either resource or from loadGroupData, is logged and leaves
            // the category lists holding whatever was added before it.
            try
            {
                string LatexListPath = "RensaTro.Resource.Formula.latexList.plist";
                //每个latex的序列顺序
                string LatexListOrderPath = "RensaTro.Resource.Formula.latexListOrder.plist";

                Assembly assembly = Assembly.GetExecutingAssembly();
                // If this root is not a dictionary, the order file is not read and loadGroupData
                // still runs with all four lists empty; on an empty database that saves the four
                // groups with no items.
                PList.PListRoot root = PList.PListRoot.Load(assembly.GetManifestResourceStream(LatexListPath));
                //创建PListDict 
                if (root.Root is PListDict dict)
                {
                    //保存起来备用
                    itemsDic = dict;

                    //从资源文件里面获取生成的顺序（工具自动生成，模型拆分需要记录，因为模型是从字典里面顺序输出，key作为标识的，一定程度的混乱）
                    PListRoot orderListRoot = PListRoot.Load(assembly.GetManifestResourceStream(LatexListOrderPath));
                    // The order file decides both which keys become models and their ItemIndex; a
                    // key present in latexList.plist but absent from this array gets no model.
                    // Non-string array entries are skipped.
                    if (orderListRoot.Root is PListArray orderList)
                    {
                        foreach (var key in orderList)
                        {
                            if (key is PListString constKey)
                            {
                                loadOriginalItemByKey(constKey.Value);
                            }
                        }
                    }
                }
                // 处理完之后加载指定格式数据到数据库里面
                loadGroupData();
            }
            catch (Exception ex)
            {
                Logger.LogException("初始化公式符号数据时出错！", ex);
            }
        }

        /// <summary>
        /// Sorts one key into a category by substring, taking the first match in the order
        /// template, symbol, greekAlphabet, function; a key that matches none is discarded.
        /// ItemIndex is the list length before the add, so indexes run 0, 1, 2 within each
        /// category, e.g. the third symbol key gets 2.
        /// </summary>
        void loadOriginalItemByKey(string key)
        {
            if (itemsDic != null)
            {
                FormulaItemModel itemModel = NewItemByKey(key);
                if (itemModel == null)
                    return;

                if (key.Contains("template"))
                {
                    itemModel.ItemIndex = templateItemModels.Count;
                    templateItemModels.Add(itemModel);
                }
                else if (key.Contains("symbol"))
                {
                    itemModel.ItemIndex = symbolItemModels.Count;
                    symbolItemModels.Add(itemModel);
                }
                else if (key.Contains("greekAlphabet"))
                {
                    itemModel.ItemIndex = greekItemModels.Count;
                    greekItemModels.Add(itemModel);
                }
                else if (key.Contains("function"))
                {
                    itemModel.ItemIndex = functionItemModels.Count;
                    functionItemModels.Add(itemModel);
                }
            }
        }

        public FormulaItemModel NewItemByKey(string key)
        {
            PListDict dict = itemsDic;
            try
            {
                if (dict != null)
                {
                    FormulaItemModel itemModel = new FormulaItemModel();

                    string latex = (dict[key] as PListString).Value;
                    itemModel.Latex = latex;
                    itemModel.Key = key;
                    //公式图片资源名称一般和公式名称一致
                    //打包的图片
                    string sourceName = string.Format("{0}@2x.png", key);
                    itemModel.SourceName = sourceName;
                    return itemModel;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }


        /// <summary>
        /// Receives the group list built by GetFormulaGroupList.
        /// </summary>
        public delegate void FormulaGroupsCallBack(List<FormulaGroupModel> formulaGroupModels);


        /**
         * 加载分组数据
         */
        private void loadGroupData()
        {
            // 查询出所有的分组
            FormulaGroupRepository formulaGroupRepository = new FormulaGroupRepository();
            FormulaItemRepository formulaItemRepository = new FormulaItemRepository();
            // An empty group table is treated as a first run, so the default groups and every
            // resource item are written. Otherwise only the fixed keys further down are checked
            // and appended where missing.
            List<FormulaGroupModel> formulaGroupModels = formulaGroupRepository.GetAll();
            if (!formulaGroupModels.Any())
            {
                // 这次查询都是空的，需要加入默认数据
                // 新增分组数据
                FormulaGroupModel model1 = new FormulaGroupModel();
                model1.Identifier = kTemplateGroupIdentifier;
                model1.Name = "常用模板";
                model1.GroupIndex = 0;
                model1.Type = FormulaGroupType.Default;

                FormulaGroupModel model2 = new FormulaGroupModel();
                model2.Identifier = kSymbolGroupIdentifier;
                model2.Name = "常用符号";
                model2.GroupIndex = 1;
                model2.Type = FormulaGroupType.Default;

                FormulaGroupModel model3 = new FormulaGroupModel();
                model3.Identifier = kGreekGroupIdentifier;
                model3.Name = "希腊字母";
                model3.GroupIndex = 2;
                model3.Type = FormulaGroupType.Default;

                FormulaGroupModel model4 = new FormulaGroupModel();
                model4.Identifier = kFunctionGroupIdentifier;
                model4.Name = "函数";
                model4.GroupIndex = 3;
                model4.Type = FormulaGroupType.Default;

                formulaGroupModels = new List<FormulaGroupModel>()
                {
                    model1,model2,model3,model4
                };

                // 将所有的数据加载到分组中
                List<FormulaItemModel> formulaItemModels = new List<FormulaItemModel>();
                // The same model objects held in the category lists are stamped with a new GUID
                // and their group. ItemIndex i equals the value loadOriginalItemByKey already gave
                // them.
                for (int i = 0; i < TemplateItemModels.Count; i++)
                {
                    FormulaItemModel item = TemplateItemModels[i];
                    item.Identifier = Guid.NewGuid().ToString();
                    item.GroupIdentifier = kTemplateGroupIdentifier;
                    item.ItemIndex = i;
                    formulaItemModels.Add(item);
                }
                for (int i = 0; i < SymbolItemModels.Count; i++)
                {
                    FormulaItemModel item = SymbolItemModels[i];
                    item.Identifier = Guid.NewGuid().ToString();
                    item.GroupIdentifier = kSymbolGroupIdentifier;
                    item.ItemIndex = i;
                    formulaItemModels.Add(item);
                }
                for (int i = 0; i < GreekItemModels.Count; i++)
                {
                    FormulaItemModel item = GreekItemModels[i];
                    item.Identifier = Guid.NewGuid().ToString();
                    item.GroupIdentifier = kGreekGroupIdentifier;
                    item.ItemIndex = i;
                    formulaItemModels.Add(item);
                }
                for (int i = 0; i < FunctionItemModels.Count; i++)
                {
                    FormulaItemModel item = FunctionItemModels[i];
                    item.Identifier = Guid.NewGuid().ToString();
                    item.GroupIdentifier = kFunctionGroupIdentifier;
                    item.ItemIndex = i;
                    formulaItemModels.Add(item);
                }

                // Groups are saved before items, both inside a single ExecuteTransaction call on
                // the common database.
                TransactionManager transactionManager =
                    new TransactionManager(DatabaseType.CommonDatabase);
                transactionManager.ExecuteTransaction(() =>
                {
                    formulaGroupRepository.SaveToDatabase(formulaGroupModels);
                    formulaItemRepository.SaveToDatabase(formulaItemModels);
                });
            }
            else
            {
                // 数据库不为空
                List<FormulaItemTable> listDB = null;

                // Keys that a database seeded earlier may lack. Each is added only if the plist
                // has it, its category group exists, and no stored row in that group already
                // carries the key.
                foreach (var k in new string[] 
                { "symbol80", "symbol81", "symbol82", "symbol83", "template46", "template47", "template48", "template49", "template50", })
                {
                    string groupIdentifier = getGroupIdentifier(k);
                    if (string.IsNullOrEmpty(groupIdentifier))
                        continue;
                    FormulaItemModel itemModel = NewItemByKey(k);
                    if (itemModel != null && findFormulaGroupModel(formulaGroupModels, k) != null)
                    {
                        // The group's rows are reloaded for each key, so keys added earlier in
                        // this loop are counted. With 80 stored symbol rows lacking symbol80,
                        // symbol80 gets ItemIndex 80 and symbol81 then gets 81.
                        listDB = formulaItemRepository.GetAllByGroupId(groupIdentifier);
                        if (!groupModelHasItem(listDB, k))
                        {
                            itemModel.Identifier = Guid.NewGuid().ToString();
                            itemModel.GroupIdentifier = groupIdentifier;
                            itemModel.ItemIndex = listDB.Count;
                            formulaItemRepository.SaveToDatabase(itemModel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same substring precedence as loadOriginalItemByKey; returns an empty string when no
        /// category matches, which callers treat as no group.
        /// </summary>
        private static string getGroupIdentifier(string key)
        {
            if (key.Contains("template"))
            {
                return kTemplateGroupIdentifier;
            }
            else if (key.Contains("symbol"))
            {
                return kSymbolGroupIdentifier;
            }
            else if (key.Contains("greekAlphabet"))
            {
                return kGreekGroupIdentifier;
            }
            else if (key.Contains("function"))
            {
                return kFunctionGroupIdentifier;
            }
            return "";
        }

        /// <summary>
        /// Returns the first group whose Identifier equals the key's category identifier, or null
        /// when the key has no category or that group is not in the list.
        /// </summary>
        private static FormulaGroupModel findFormulaGroupModel(List<FormulaGroupModel> formulaGroupModels,
            string key)
        {
            string groupIdentifier = getGroupIdentifier(key);
            if (string.IsNullOrEmpty(groupIdentifier))
                return null;

            foreach (FormulaGroupModel formulaGroupModel in formulaGroupModels)
            {
                if (formulaGroupModel.Identifier == groupIdentifier)
                {
                    return formulaGroupModel;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear scan comparing each stored key exactly with the given key.
        /// </summary>
        private static bool groupModelHasItem(List<FormulaItemTable> listDB, string key)
        {
            foreach (var data in listDB)
            {
                if (data.key == key)
                {
                    return true;
                }
            }
            return false;
        }
    }

}
