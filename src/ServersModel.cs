/*
 * Stores a list of server strings as a DBModel, whose Timestamp decides when the list must be
 * fetched again.
 */
using Briralix;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;

[Serializable]
public class ServersModel : DBModel
{
    [JsonIgnore]
    public const string FileName = "Servers.save";

    [JsonProperty("servers", NullValueHandling = NullValueHandling.Ignore)]
    public List<string> Servers = new List<string>();
    #region IModel implementation

    /// <summary>
    /// Debug builds always report that an update is needed; otherwise only a strictly newer version
    /// does, so an equal version keeps the cached list.
    /// </summary>
    public override bool NeedUpdate(long version)
    {
        if(Briralix.DebugModeManager.isDebugBuild || version > Timestamp)
        {
            return true;
        }
        return false;
    }

    public override void CheckVersion(VersionsModel versions)
    {
        // Timestamp is seeded from versions.Servers only while it is still zero; once set, it is
        // left unchanged.
        if(Timestamp == 0 && versions != null)
        {
            Timestamp = versions.Servers;
        }
    }
    #endregion
}
