using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using System;
using System.IO;
using System.Linq;

namespace ELLEDEX.MapLibrary.Map
{
    /// <summary>
    /// Copies the pictures of a map's image nodes (sub maps included) into an export folder, each
    /// named by its node id as MapRepository.LoadAllImageForContentImageNode reads them back.
    /// </summary>
    public class ImgExportProcessor
    {
        private static readonly ImgExportProcessor instance = new ImgExportProcessor();

        public static ImgExportProcessor GetInstance()
        {
            return instance;
        }

        public void ExportImgForMapModel(MapModel mapModel, string imageFolder, Action finished)
        {
            foreach (var node in mapModel.GetAllMapModel().SelectMany(p => p.GetNodeModels()).Where(p => p.NodeType == MMNodeType.Image))
            {
                try
                {
                    string source = NodeRepository.GetImageResPath(node, out bool _);
                    if (!string.IsNullOrEmpty(source) && File.Exists(source))
                    {
                        File.Copy(source, Path.Combine(imageFolder, node.identifier + Path.GetExtension(source)), true);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("导出图片节点图片时出错！", ex);
                }
            }
            finished?.Invoke();
        }
    }
}
