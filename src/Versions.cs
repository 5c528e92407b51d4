/*
 * Plain data holder for a version number, its download path and description, published through
 * DataManager.Versions.
 */
namespace SELLAVIO
{
   public class Versions
    {
       public string version { get; set; }

       public string versionPath { get; set; }
       public string describe { get; set; }
    }
}
