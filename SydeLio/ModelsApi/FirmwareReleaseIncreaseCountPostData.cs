/*
 * Gives three count-type strings and a body of release id and type; type is not checked against
 * those strings.
 */
namespace SydeLio.ModelsApi
{
    public class FirmwareReleaseIncreaseCountType
    {
        public static string Download = "download";
        public static string UpdateOk = "update_ok";
        public static string UpdateFail = "update_fail";
    }

    public class FirmwareReleaseIncreaseCountPostData
    {
       

        public string id { get; set; }

        public string type { get; set; }

    }
}
