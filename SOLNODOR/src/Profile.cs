using Newtonsoft.Json;

namespace SOLNODOR
{
    /// <summary>
    /// Service profile 服务配置文件类 表示 MASS 中可能被连接的配置文件和 uid
    /// </summary>
    public class Profile
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="Profile"/> class.
        /// </summary>
        public Profile()
        {
            // Empty strings rather than null, so Equals and Update compare two unset profiles as
            // equal.
            UID=string.Empty;
            Name=string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Profile"/> class.
        /// </summary>
        /// <param name="uid">MASS 服务的 uid.</param>
        /// <param name="name">服务配置文件的名称.</param>
        public Profile(string uid,string name)
		{
			UID=uid;
            Name=name;
        }

        /// <summary>
        /// MASS 服务 uid.
        /// </summary>
        public string UID { get; protected set; }

        /// <summary>
        /// 服务配置文件的名称.
        /// </summary>
        public string Name { get; protected set; }
       
        /// <summary>
        /// 解析JSON以生成配置文件
        /// </summary>
        /// <param name="json">JSON 配置文件.</param>
        /// <param name="tmp_profile">解析后的 Profile，如果未成功，则为 Null.</param>
        internal static void Parse(dynamic json, out Profile tmp_profile)
        {
            try
            {
                // Dynamic member access throws when the field is missing or not convertible to
                // string; the catch turns that into a null result.
                string uid = json.uid;
                string name = json.name;
                tmp_profile = new Profile(uid, name);
            }
            catch (System.Exception)
            {
                // Callers must test for null; any parse failure yields null instead of an
                // exception.
                tmp_profile = null;
            }
        }

        /// <summary>
        /// 判断两个 Profile 对象是否相同
        /// </summary>
        /// <param name="profile">个人资料对象.</param>
        internal bool Equals(Profile profile)
        {
            if (profile == null) { return false; }

            // Both fields must match; a profile whose name changed under the same UID counts as
            // different.
            return (this.Name == profile.Name) && (this.UID == profile.UID);
        }

        /// <summary>
        /// 如果两个 Profile 不同，则更新 UID 和名称.
        /// </summary>
        /// <returns><c>true</c>, 如果 Profile 已更改, <c>false</c> 否则.</returns>
        /// <param name="profile">用于更新 UID 和名称的个人资料.</param>
        internal bool Update(Profile profile)
        {
            // A null argument is unequal here, so the next line throws on it.
            if (!this.Equals(profile))
            {
                // Changing UID here leaves the owning ProfileList key unchanged, so callers should
                // only pass a profile with the same UID.
                this.UID = profile.UID;
                this.Name = profile.Name;
                return true;
            }

            return false;
        }
    }
}
