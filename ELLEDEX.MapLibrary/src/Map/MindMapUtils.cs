/*
 * Static helpers for the mind map. They step the zoom through a fixed list of percentage presets,
 * export a map to an .mkr archive, and find the extreme top and bottom edges of a set of nodes.
 * The zoom helpers parse the preset texts back into fractions, so the order of the list decides
 * which way "larger" and "smaller" move. Export has two steps. The dialog overload picks a path
 * and builds a status callback that runs on the UI dispatcher. The path overload then writes JSON
 * and images into a temporary folder on a background task, zips the folder to the chosen file, and
 * reports status 1 at the start and status 2 with a success flag at the end.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Node;
using MM.UI.Commons;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Prism.Events;
using System.Threading.Tasks;
using static ELLEDEX.MapLibrary.Map.MindMap;

namespace ELLEDEX.MapLibrary.Map
{
    public class MindMapUtils
    {
        /// <summary>
        /// The presets run from largest to smallest, so a higher index means zooming out. The scale
        /// helpers strip the "%" and divide by 100, so each entry must be an integer followed by
        /// "%".
        /// </summary>
        public static List<string> MapScaleTexts = new List<string> { "400%", "300%", "200%", "150%", "100%", "80%", "50%", "20%" };

        /// <summary>
        /// Returns the next preset above currentScale, so 1.0 gives 1.5. A scale that is not
        /// exactly a preset, or is already 4.0, comes back unchanged.
        /// </summary>
        public static double GetLargerMapScale(double currentScale)
        {
            return GetMapScale(currentScale, false);
        }

        /// <summary>
        /// Returns the next preset below currentScale, so 1.0 gives 0.8. At 0.2, or at any scale
        /// that is not a preset, the scale comes back unchanged.
        /// </summary>
        public static double GetSmallerMapScale(double currentScale)
        {
            return GetMapScale(currentScale, true);
        }

        /// <summary>
        /// Walks the presets from the smallest upward and returns the first one strictly greater
        /// than currentScale. So 0.9 gives 1.0, and 1.0 gives 1.5 rather than itself.
        /// </summary>
        public static double GetNearestMapScale(double currentScale)
        {
            for (int i = MapScaleTexts.Count - 1; i >= 0; i--)
            {
                string scaleText = MapScaleTexts[i];
                if (scaleText != null && !String.IsNullOrEmpty(scaleText) && scaleText.Contains("%"))
                {
                    int value;
                    String temp_value = scaleText.Replace("%", "");
                    if (Int32.TryParse(temp_value, out value))
                    {
                        double currentScaleInize = value / 100d;
                        if (currentScale < currentScaleInize)
                        {
                            currentScale = currentScaleInize;
                            return currentScale;
                        }
                    }
                }
            }

            // Reached when no preset exceeds currentScale, for example at 4.0 or above, and falls
            // back to 100%.
            return 1;
        }

        private static double GetMapScale(double currentScale, bool smaller)
        {
            // The lookup only works when the product formats to exactly a preset text. For
            // example, 1.5 becomes "150%" and matches, while 1.25 becomes "125%", gets index -1
            // and falls through to returning the scale unchanged.
            string scaleText = (currentScale * 100).ToString() + "%";
            int index = MapScaleTexts.IndexOf(scaleText);
            if (smaller)
            {
                // Zooming out moves one entry toward the end of the list; from the last entry
                // there is nowhere to go.
                if (index >= 0 && index < MapScaleTexts.Count - 1)
                {
                    index++;
                }
                else // 如果没有,则保持不变
                {
                    return currentScale;
                }
            }
            else
            {
                // Zooming in moves one entry toward the start; index 0 is already the largest
                // preset.
                if (index > 0 && index < MapScaleTexts.Count)
                {
                    index--;
                }
                else // 如果没有,则保持不变
                {
                    return currentScale;
                }
            }

            string newScaleText = MapScaleTexts[index];
            if (newScaleText != null && !String.IsNullOrEmpty(newScaleText) && newScaleText.Contains("%"))
            {
                newScaleText = newScaleText.Replace("%", "");
                int value;
                if (Int32.TryParse(newScaleText, out value))
                {
                    return value / 100d;
                }
            }
            // Reached only if the chosen preset text fails to parse.
            return currentScale;

        }




        /// <summary>
        /// Asks the user for an .mkr path, then starts the background export. The callback passed
        /// to it marshals every status report onto the UI thread, because the finishing report can
        /// arrive from a worker thread.
        /// </summary>
        public static void ExportFile(MapModel mapModel, InfoTipDele_New ShowNoticeInfo = null, bool bOpenFinish = true)
        {
            if (mapModel == null)
            {
                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = LanguageHelper.GetValue("MapFile") + "(*.mkr)|*.mkr";
            saveFileDialog.FilterIndex = 2;
            saveFileDialog.FileName = mapModel.ExportFileName(".mkr");
            saveFileDialog.RestoreDirectory = true;
            // A cancelled or closed dialog returns before any export starts or any callback runs.
            if (saveFileDialog.ShowDialog() != true)
            {
                return;
            }
            string new_file = saveFileDialog.FileName;

            // The two status calls share this through the closure: status 1 creates it and status
            // 2 closes it. The notice only appears when ShowNoticeInfo is supplied.
            System.Windows.Window noticeWin = null;
            ExportFile(new_file, mapModel, (int nStatus, bool bRe) =>
            {
                // When there is no current Application, the report is dropped, including the
                // success event and the opening of the file.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (nStatus == 1)
                    {
                        if (ShowNoticeInfo != null)
                        {
                            noticeWin = ShowNoticeInfo("", LanguageHelper.GetValue("ExportingMkrWait"));
                        }
                        if (bRe)
                        {
                            ELLEDEX.Infrastructure.EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ELLEDEX.Business.Model.Events.ExportingFileEvent>().Publish(bRe);
                        }
                    }
                    else if (nStatus == 2)
                    {
                        // 本次事件 成功/失败

                        // 关闭提示窗口
                        if (noticeWin != null)
                        {
                            noticeWin.Close();
                            noticeWin = null;
                        }
                        if (bRe)
                        {
                            ELLEDEX.Infrastructure.EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ELLEDEX.Business.Model.Events.ExportFileSuccessEvent>().Publish(bRe);
                        }
                        // Opens the exported file only when the caller asked for it and the export
                        // succeeded.
                        if (bOpenFinish & bRe)
                        {
                            Utils.OpenFile(new_file);
                        }
                    }
                });
            }, bOpenFinish);
        }


        /// <summary>
        /// Reports status 1 synchronously before returning, then does all file work on a
        /// thread-pool task. Completion is reported as (2, true) from the image exporter's
        /// callback, or as (2, false) if the task body throws.
        /// </summary>
        public static void ExportFile(
            string filePath,
            MapModel mapModel,
            Action<int, bool> Render = null,
            bool bOpenFinish = true)
        {
            if (Render != null)
            {
                Render(1, true);
            }
            try
            {
                Task.Run(() =>
                {
                    try
                    {
                    // The temporary folder is deleted and recreated, so each export starts from an
                    // empty folder and any earlier contents are lost.
                    string rootPath = ZipPath.tempFilePath;
                    if (Directory.Exists(rootPath))
                    {
                        Directory.Delete(rootPath, true);
                    }
                    if (!Directory.Exists(rootPath))
                    {
                        Directory.CreateDirectory(rootPath);
                    }
                    MMMapExportModel mapExportModel = mapModel.ToExportEntity();
                    // The name stored in the JSON comes from the chosen file name, so plan.mkr
                    // gives "plan".
                    string mapName = Path.GetFileNameWithoutExtension(filePath);
                    mapExportModel.name = mapName;
                    string jsonStr = JsonConvert.SerializeObject(mapExportModel);

                    // The archive has a fixed layout: a file named json with the serialized map
                    // and a folder named image for the exported pictures.
                    string jsonFile = rootPath + "\\" + "json";
                    string imageFile = rootPath + "\\" + "image";
                    DirectoryInfo imgDirectory = Directory.CreateDirectory(imageFile);

                    using (StreamWriter streamWriter = File.CreateText(jsonFile))
                    {
                        streamWriter.WriteLine(jsonStr);
                        streamWriter.Close();
                    }
                    // Zipping must wait until the images are written, so it runs inside the
                    // exporter's completion callback rather than after this call.
                    ImgExportProcessor.GetInstance().ExportImgForMapModel(mapModel, imageFile, delegate
                    {
                        ZipHelper.GetInstance().ZipFileFromDirectory(rootPath, filePath, 1);
                        if (Render != null)
                        {
                            Render(2, true);
                        }
                    });
                    }
                    catch (Exception taskEx)
                    {
                        Logger.LogException("文件导出时出错！", taskEx);
                        if (Render != null)
                        {
                            Render(2, false);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // This only catches a failure to start the task; errors inside the task go to the
                // inner catch.
                Logger.LogException("文件导出时出错！", ex);
                if (Render != null)
                {
                    Render(2, false);
                }
            }
        }


        /// <summary>
        /// Smallest Top among the nodes. An empty list returns double.MaxValue unchanged, and a
        /// null list throws when enumerated.
        /// </summary>
        public static double nodesTopMinPos(List<MindBaseNode> _allChilds)
        {
            double _minTop = double.MaxValue;

            foreach (MindBaseNode m in _allChilds)
            {
                if (_minTop > m.Top)
                {
                    _minTop = m.Top;
                }
            }
            return _minTop;
        }

        /// <summary>
        /// Largest Top; an empty list returns double.MinValue.
        /// </summary>
        public static double nodesTopMaxPos(List<MindBaseNode> _allChilds)
        {
            double _maxTop = double.MinValue;

            foreach (MindBaseNode m in _allChilds)
            {
                if (_maxTop < m.Top)
                {
                    _maxTop = m.Top;
                }
            }
            return _maxTop;

        }

        /// <summary>
        /// Smallest Bottom; an empty list returns double.MaxValue.
        /// </summary>
        public static double nodesBottomMinPos(List<MindBaseNode> _allChilds)
        {
            double _minBottom = double.MaxValue;

            foreach (MindBaseNode m in _allChilds)
            {
                if (_minBottom > m.Bottom)
                {
                    _minBottom = m.Bottom;
                }
            }
            return _minBottom;

        }


        /// <summary>
        /// Largest Bottom; an empty list returns double.MinValue. For two nodes with Top/Bottom of
        /// 10/30 and 40/70, the four helpers in declared order return 10, 40, 30 and 70.
        /// </summary>
        public static double nodesBottomMaxPos(List<MindBaseNode> _allChilds)
        {
            double _maxBottom = double.MinValue;
            foreach (MindBaseNode m in _allChilds)
            {
                if (_maxBottom < m.Bottom)
                {
                    _maxBottom = m.Bottom;
                }
            }
            return _maxBottom;

        }

    }
}
