// Stand-in for the PlayFab client SDK: PlayFab.Json.JsonObject, the shape a cloud-script result arrives in.
using System.Collections.Generic;

namespace PlayFab.Json
{
    public class JsonObject : Dictionary<string, object>
    {
    }
}
