/*
 * Keeps a UID-keyed dictionary of service profiles in step with profile lists parsed from dynamic
 * JSON, and raises events for each addition, change, removal and switch of the active profile.
 * Parse walks the incoming Profiles array and passes each parsed Profile to Update, which adds it
 * or merges it into the stored entry. Parse then drops stored UIDs absent from the array and
 * finally sets ActiveProfile. That order matters because the ActiveProfile setter only accepts
 * UIDs already in the dictionary. GetUID and GetName are lookups over the same entries.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLNODOR
{
    /// <summary>
    /// service 配置文件列表
    /// </summary>
    public class ProfileList : Dictionary<string, Profile>
    {

        /// <summary>
        /// Backing field for ActiveProfile; stays null until the setter succeeds against a
        /// non-empty list.
        /// </summary>
        private string activeProfile;


        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileList"/> class.
        /// </summary>
        public ProfileList() { }

        #region Events

        /// <summary>
        /// 收到并解析新配置文件时触发的事件
        /// </summary>
        internal event EventHandler NewProfile;

        /// <summary>
        /// 收到并解析现有配置更改时触发的事件
        /// </summary>
        internal event EventHandler ProfileChanged;

        /// <summary>
        /// 当从 MASS 接收到移除已有profile指令时，触发移除profile的方法
        /// </summary>
        internal event EventHandler ProfileRemoved;

        /// <summary>
        /// 服务profile 改变时
        /// </summary>
        internal event EventHandler ActiveProfileChanged;



        /// <summary>
        /// Each On* method copies the event to a local before the null check, so a handler removed
        /// between check and call does not cause a null invocation; the incoming e is ignored and
        /// EventArgs.Empty is passed on.
        /// </summary>
        internal void OnNewProfile(object sender, EventArgs e)
        {
            var handler = NewProfile;
            if (handler != null) { handler(sender, EventArgs.Empty); }
        }

        internal void OnProfileChanged(object sender, EventArgs e)
        {
            var handler = ProfileChanged;
            if (handler != null) { handler(sender, EventArgs.Empty); }
        }

        internal void OnActiveProfileChanged(object sender, EventArgs e)
        {
            var handler = ActiveProfileChanged;
            if (handler != null) { handler(sender, EventArgs.Empty); }
        }

        internal void OnProfileRemoved(object sender, EventArgs e)
        {
            var handler = ProfileRemoved;
            if (handler != null) { handler(sender, EventArgs.Empty); }
        }

    #endregion




        /// <summary>
        /// 用给定的 profile 更新列表：不存在时添加并触发 NewProfile，
        /// 已存在且内容改变时更新并触发 ProfileChanged
        /// </summary>
        /// <returns><c>true</c>, 如果添加或更改了 profile, <c>false</c> 否则.</returns>
        /// <param name="profile">要添加或更新的 profile.</param>
        internal bool Update(Profile profile)
        {
            // A null profile fails at profile.UID and a null UID fails in TryGetValue; both are
            // swallowed here and reported as false.
            try
            {
                Profile p;
                if (!TryGetValue(profile.UID, out p))
                {
                    this.Add(profile.UID, profile);
                    this.OnNewProfile(profile, EventArgs.Empty);
                }
                else
                {
                    // The stored instance is changed in place, so holders of that object see the
                    // new Name; the event sender is the incoming profile, not the stored one.
                    if (this[profile.UID].Update(profile))
                    {
                        this.OnProfileChanged(profile, EventArgs.Empty);
                        return true;
                    }
                    return false;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            // Reached only from the add branch, because the existing-entry branch returns before
            // this point.
            return true;
        }

        /// <summary>
        /// 预期此处会得到一串字符
        /// 当 MASS 接收到应用连接 profile信号后，将发送环境、活动配置文件 UID 和可用配置文件列表 给客户端
        /// 此方法负责解析这些字段并赋予对应属性，成功时将调用自身的带参数版本的方法
        /// </summary>
        /// <param name="json">以 Dictionary 格式存储的 JSON 数据.</param>
        internal bool Parse(ref dynamic json)
        {
            #region 确定该信号为profile信号，连接到 profile，或更改活动profile
            try
            {
                string activeProfileUid = json.ActiveProfile;

                var profiles = json.Profiles;

                // 如果将来传来的是一个空列表，则清空当前答案并退出
                if (profiles.Count == 0)
                {
                    // An empty array clears every entry without raising ProfileRemoved, and
                    // activeProfile keeps its old value.
                    this.Clear();

                    return false;
                }

                // Collects the UIDs seen in this message; it has no subscribers, so its Update
                // raises nothing outside.
                ProfileList tmplist = new ProfileList();
                foreach (var profile in profiles)
                {
                    Profile tmp_profile;
                    // Entries that fail to parse come back null and are skipped, so a previously
                    // stored profile with that UID is removed below.
                    Profile.Parse(profile, out tmp_profile);
                    if (tmp_profile != null)
                    {
                        Update(tmp_profile);
                        tmplist.Update(tmp_profile);
                    }
                }

                // Remove any profile not in the new list.
                var removed = this.Where(item => !tmplist.ContainsKey(item.Key)).ToList();
                // The candidates were copied with ToList first, because removing from the
                // dictionary while enumerating it would throw.
                foreach (var item in removed)
                {
                    this.Remove(item.Key);
                    OnProfileRemoved(item.Value, EventArgs.Empty);
                }

                // An unknown UID throws in the setter, making Parse return false even though the
                // adds and removals above remain applied.
                ActiveProfile = json.ActiveProfile;
            }
            catch (System.Exception)
            {
                return false;
            }
            #endregion
            return true;
        }



        /// <summary>
        /// 获取或设置当前配置文件 UID，在设置时发出 ActiveProfileChanged
        /// </summary>
        public string ActiveProfile
        {
            get { return activeProfile; }

            internal set
            {
                // Only set the value and trigger the event if the we already have
                // some profiles & the value has changed.
                if (Count != 0)
                {
                    Profile profile;
                    if (TryGetValue(value, out profile))
                    {
                        if (ActiveProfile != profile.UID)
                        {
                            activeProfile = profile.UID;
                            OnActiveProfileChanged(profile, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        throw new System.Exception("Profile not exist");
                    }
                }
            }
        }



        /// <summary>
        /// 获取配置文件的UID
        /// </summary>
        /// <returns>The UID.</returns>
        /// <param name="Name">配置文件名称.</param>
        public string GetUID(string Name)
        {
            // Scans every entry without stopping, so if two profiles share a name the last one in
            // enumeration order wins; returns null when none match.
            string uid = null;
            foreach (var item in this)
            {
                if (item.Value.Name == Name)
                {
                    uid = item.Key;
                }
            }
            return uid;
        }
        /// <summary>
        /// Gets the profile's name.根据UID获取Name
        /// </summary>
        /// <returns>The name.</returns>
        /// <param name="uid">键.</param>
        public string GetName(string uid)
        {
            try
            {
                Profile p;
                // For an unknown UID p stays null and p.Name throws, which the catch turns into
                // null; a null uid also ends in null.
                TryGetValue(uid, out p);
                return p.Name;
            }
            catch
            {
                return null;
            }
        }
    }
}
