/*
 * Turns a TaskStatusCode into a Chinese message describing a sync task's result. Codes without
 * their own case fall back to one generic failure message, so the method never returns null.
 */
using System;

namespace ELLEDEX.Constant.Enums {
    public class TaskStatusCodeString {

        /// <summary>
        /// Static and takes the code as a parameter, so it does not override object.ToString;
        /// callers invoke TaskStatusCodeString.ToString(code).
        /// </summary>
        public static string ToString(TaskStatusCode code) {
            switch (code) {
                case TaskStatusCode.Success:
                    return "同步成功！";
                case TaskStatusCode.Disable:
                    return "同步任务繁忙！请稍后重试";

                case TaskStatusCode.Offline:
                    return "当前账号未登陆，请登录后重试";
                case TaskStatusCode.InvalidToken:
                    return "当前账号登陆信息已过期，请重新登录";
                case TaskStatusCode.Conflict:
                    return "同步失败！云端和本地文件存在冲突";
                // Returns the same text as Conflict, so the message alone cannot tell these two
                // codes apart.
                case TaskStatusCode.ConflictNotHandled:
                    return "同步失败！云端和本地文件存在冲突";
                case TaskStatusCode.FailRequestData:
                    return "云端文件获取失败！";
                case TaskStatusCode.FailRequestDel:
                    return "云端删除信息获取失败！";
                case TaskStatusCode.NoLocalData:
                    return "本地无数据";
                case TaskStatusCode.NoCloudData:
                    return "云端无数据";
                case TaskStatusCode.FailBuildList:
                    return "生成文件列表失败";
                case TaskStatusCode.Exception:
                    return "同步出现异常，请稍后重试";
                case TaskStatusCode.DataSaveFail:
                    return "数据保存失败！";
                case TaskStatusCode.DataSyncFail:
                    return "数据同步失败！";
                case TaskStatusCode.NetworkProblem:
                    return "网络异常，请稍后重试！";
                case TaskStatusCode.DataUploadFail:
                    return "数据上传失败！";
                case TaskStatusCode.TimeOut:
                    return "操作已超时，请稍后重试";
                case TaskStatusCode.Cancel:
                    return "同步操作已取消";
                // Catches any code not listed above, including integers cast to TaskStatusCode
                // that match no named member.
                default:
                    break;
            }

            // Reached only through the default branch, since every case above returns.
            return "文件同步失败！";
        }

    }
}
