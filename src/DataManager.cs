/*
 * Static helpers and process-wide state shared by the windows: login and version data, blocking
 * HTTP GET, app.config reads and writes, drive formatting, diskpart script output, size text and
 * IPv4 checks. Windows communicate through these statics. For example, KePanDialog reads Versions
 * in its constructor and stores the fetched key in key, so the values must be filled before the
 * dependent windows open.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace SELLAVIO
{
    public class DataManager
    {

        public static List<Versions> vers;
        /// <summary>
        /// Must be non-null before KePanDialog is created, because its constructor dereferences it.
        /// </summary>
        public static Versions Versions { get; set; }
        //ip地址
        static public string ipAdress { get; set; } = "";
        //用户名
        static public string userName { get; set; } = "";
        //子网掩码
        static public string subnetMask { get; set; } = "";
        //网关
        static public string gateWay { get; set; } = "";
        //刻录次数
        static public string checkChance { get; set; } = "";

        /// <summary>
        /// Holds the "data" value from the key service; an empty value stops a burn from starting.
        /// </summary>
        public static string key { get; set; } = "";

        /// <summary>
        /// Blocking GET that decodes the whole body with the given encoding. GetResponse throws
        /// WebException on error statuses, and the using blocks close the response and reader.
        /// </summary>
        public static string SendRequest(Encoding encoding, string url)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);

            httpWebRequest.Method = "GET";
            using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
            using (StreamReader streamReader = new StreamReader(response.GetResponseStream(), encoding))
            {
                return streamReader.ReadToEnd();
            }
        }


        /// <summary>
        /// The drive name must look like "E:" or "E:\"; anything else returns false before cmd
        /// starts. Success is detected only by a specific completion word in cmd's output.
        /// </summary>
        public bool FormatDisk(string DiskName)
        {
            if (DiskName == null || !Regex.IsMatch(DiskName, @"^[A-Za-z]:\\?$"))
            {
                return false;
            }
            //创建进程
            ProcessStartInfo info = new ProcessStartInfo("cmd.exe");
            info.RedirectStandardInput = true; //启用输入
            info.RedirectStandardOutput = true;//启用输出
            info.UseShellExecute = false;
            Process pro = Process.Start(info);
            if (pro != null)
            {
                pro.StandardInput.WriteLine("FORMAT " + DiskName + " /y /FS:FAT32 /V:BMECG /Q");  //写入命令
                //关闭进程
                pro.StandardInput.Close();

                // ReadToEnd blocks until cmd has exited and its output is complete.
                if (pro.StandardOutput.ReadToEnd().Contains("已完成"))//输出信息
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// 前端更新配置文件
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="valueName"></param>
        public static void UpdateSettingString(string settingName, string valueName)
        {
            Configuration cf = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            //判断此项是否存在，存在则删除
            if (ConfigurationManager.AppSettings[settingName] != null)
            {
                cf.AppSettings.Settings.Remove(settingName);
            }
            //添加此项
            cf.AppSettings.Settings.Add(settingName, valueName);
            cf.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
        /// <summary>
        /// 读取配置文件
        /// </summary>
        /// <param name="settingName"></param>
        /// <returns></returns>
        public static string GetSettingString(string settingName)
        {
            try
            {
                return ConfigurationManager.AppSettings[settingName].ToString();
            }
            catch (Exception)
            {
                return null;
            }

        }
        /// <summary>
        /// B转换为KB，MB，GB，TB
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string GetSizeUseUnit(string size)
        {
            double filesize = Convert.ToDouble(size);

            var str = filesize.ToString("N");

            string[] s;
            s = str.Split(',');
            var result = "0";
            switch (s.GetUpperBound(0))
            {
                case 0:
                    result = s[0] + " 字节";
                    break;
                case 1:
                    result = s[0] + "." + s[1].Substring(0, 2) + " K";
                    break;
                case 2:
                    result = s[0] + "." + s[1].Substring(0, 2) + " M";
                    break;
                case 3:
                    result = s[0] + "." + s[1].Substring(0, 2) + " G";
                    break;
                case 4:
                    result = s[0] + "." + s[1].Substring(0, 2) + " T";
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Writes a diskpart script that cleans the selected volume, creates a 16000 MB primary
        /// partition and quick-formats it as FAT32. FileMode.Create overwrites an existing script.
        /// </summary>
        public static void CreatDiskConfig(string diskName, string filePath)
        {
            if (diskName != null)
            {
                // Removes CR and LF so the name cannot add extra script lines.
                diskName = Regex.Replace(diskName, "[\r\n]", "");
            }
            //创建bin文件
            FileStream file = new FileStream(filePath, FileMode.Create);
            StreamWriter sw = new StreamWriter(file, System.Text.Encoding.Default);
            sw.WriteLine("list VOLUME");

            sw.WriteLine("select VOLUME " + diskName);
            sw.WriteLine("clean");
            sw.WriteLine("create partition primary size=" + 16000);
            sw.WriteLine("format fs=fat32 quick");
            sw.WriteLine("exit");
            sw.Flush();
            sw.Close();
            file.Close();
        }

        public static bool JudgeIPFormat(String strJudgeString)
        {
            bool result = false;
            bool bln_legal = true;//默认为合法
            //利用正则表达式判断字符串是否符合IP格式
            Regex r = new Regex(@"^[0-9]{1,3}.[0-9]{1,3}.[0-9]{1,3}.[0-9]{1,3}$");
            result = r.IsMatch(strJudgeString);
            if (result == true)//格式符合的情况下，判断IP段是否合法
            {
                //取得输入的IP段放入字符串数组中
                string[] IPStr = strJudgeString.Split('.');
                //对每一字符串所代表的IP段进行分析
                int Length = IPStr.Length - 1;
                if (Length == 3) //只有格式为"XXX.XXX.XXX.XXX"类型的才进行判断
                {
                    for (int i = 0; i <= IPStr.Length - 1; i++)
                    {
                        if (Convert.ToInt32(IPStr[i]) > 255) //如果IP段大于255则不合法
                        {
                            bln_legal = false;
                        }
                    }
                }//end of if(length == 3)
                else
                {
                    bln_legal = false;
                }
            }//end of if(result == true)
            else
            {
                bln_legal = false;
            }
            return bln_legal;
        }
    }
}
