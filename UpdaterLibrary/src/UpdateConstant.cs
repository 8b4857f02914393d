/*
 * The default update server root URL, held as a compile-time constant.
 */
namespace UpdaterLibrarySharedProject
{
    public class UpdateConstant
    {
        /// <summary>
        /// 更新服务器地址
        /// </summary>
        public const string RootUrl = "http://localhost:8090/";
    }
}
