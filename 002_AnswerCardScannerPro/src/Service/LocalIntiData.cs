/*
 * Keeps the scanner's local state between runs: a student list and a LocalModel configuration go
 * under the keys "Student" and "LocalModel" in one DatEx file at savePath, and the last scan name
 * goes into a separate UTF-8 text file. The two loaders each put a fresh DatEx into the shared
 * SaveUserInstance, and the two savers reuse that instance, creating one only if no load has run.
 * The loaders and the scan-name methods log errors and fall back to defaults, while the two DatEx
 * savers have no catch of their own.
 */
using AnswerCardScannerPro.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AnswerCardScannerPro.Service
{
   public class LocalIntiData
    {
       /// <summary>
       /// Shared by all four DatEx methods; each load replaces it, so a later save writes through
       /// whichever instance the most recent load created.
       /// </summary>
       public static DatEx SaveUserInstance;

        /// <summary>
        /// Both keys use this one path, so students and configuration are read from and saved to
        /// the same file.
        /// </summary>
        static string savePath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Student");

        /// <summary>
        /// 取出Student.在的数据
        /// </summary>
        /// <returns></returns>
        public static List<AnswerCardScannerPro.Models.Student> GetUser()
        {
            // Returned unchanged when the file or key is missing or loading throws, so callers get
            // an empty list then; the 'as' cast below gives null if the stored value is not a List
            // of Student.
            List<AnswerCardScannerPro.Models.Student> list = new List<AnswerCardScannerPro.Models.Student>();
            try
            {
                SaveUserInstance = new DatEx(savePath);
                if (File.Exists(savePath))
                {
                    SaveUserInstance.LoadDataInfo("Student");

                    if (SaveUserInstance.IsExist("Student"))
                    {
                        
                        list = SaveUserInstance.GetData("Student") as List<AnswerCardScannerPro.Models.Student>;
                    }
                }
               
            }
            catch (Exception e)
            {
                Quanevel.Common.Utility.Logger.Log.Error(e, "", "1");
            }

            return list;
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        /// <param name="list"></param>
        public static void SaveUser(List<AnswerCardScannerPro.Models.Student> list)
        {
            // A new DatEx is created here only when neither loader has run yet.
            if (SaveUserInstance ==null)
            {
                SaveUserInstance = new DatEx(savePath);
            }
            // The write is gated on App.ScanStuList having at least one item, and the list
            // argument is what gets stored; when the condition fails nothing is written.
            if (App.ScanStuList!=null && App.ScanStuList.Count>0)
            {
                SaveUserInstance.SetData("Student", list);
                SaveUserInstance.SaveDataInfo(savePath);
            }
        }


        /// <summary>
        /// 获取配置信息
        /// </summary>
        /// <returns></returns>
        public static AnswerCardScannerPro.Models.LocalModel IntiPCData()
        {
            // Returned as a default when the file or key is absent or loading fails; a stored
            // value of another type makes the cast below give null.
            AnswerCardScannerPro.Models.LocalModel localModel = new AnswerCardScannerPro.Models.LocalModel();
            try
            {
                SaveUserInstance = new DatEx(savePath);
                if (File.Exists(savePath))
                {
                    SaveUserInstance.LoadDataInfo("LocalModel");
                    if (SaveUserInstance.IsExist("LocalModel"))
                    {
                        localModel = SaveUserInstance.GetData("LocalModel") as AnswerCardScannerPro.Models.LocalModel;
                    }
                }

            }
            catch (Exception e)
            {
                Quanevel.Common.Utility.Logger.Log.Error(e, "", "1");
            }
            return localModel;
        }


        /// <summary>
        /// 保存配置信息
        /// </summary>
        /// <param name="localModel"></param>
        public static void SavePCData(AnswerCardScannerPro.Models.LocalModel localModel)
        {

            if (SaveUserInstance == null)
            {
                SaveUserInstance = new DatEx(savePath);
            }


            // A model with an empty PcNum is never written, so the stored configuration can only
            // be replaced by one that carries a machine number.
            if (localModel!=null && !string.IsNullOrEmpty(localModel.PcNum))
            {
                SaveUserInstance.SetData("LocalModel", localModel);
                SaveUserInstance.SaveDataInfo(savePath);
            }

         

        }


        /// <summary>
        /// 获取上次扫描的文件名
        /// </summary>
        public static void GetScanName()
        {
            try
            {
                string strFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LastScanName");
                if (File.Exists(strFileName))
                {
                    // App.ScanName keeps its previous value when the file is missing or reading
                    // fails.
                    App.ScanName = File.ReadAllText(strFileName,Encoding.UTF8);
                }
            }
            catch (Exception ee)
            {
                Quanevel.Common.Utility.Logger.Log.Error(ee, "", "1");
            }
        }

        /// <summary>
        /// 保存文件名
        /// </summary>
        public static void SaveScanName()
        {

            try
            {

                // Skipping empty names leaves the last non-empty name on disk.
                if (!string.IsNullOrEmpty(App.ScanName))
                {
                    string strFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LastScanName");
                    File.WriteAllText(strFileName, App.ScanName,Encoding.UTF8);
                }
            }
            catch (Exception ee)
            {
                Quanevel.Common.Utility.Logger.Log.Error(ee, "", "1");
            }
        }
    }
   

  

}
