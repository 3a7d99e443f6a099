// Stand-in for Stan's Assets SA.Common.Util.IdFactory: ids that stay unique across runs, kept in PlayerPrefs.
using UnityEngine;

namespace SA.Common.Util
{
    public static class IdFactory
    {
        const string Key = "SA.Common.Util.IdFactory";

        public static int NextId
        {
            get
            {
                int id = PlayerPrefs.GetInt(Key, 0) + 1;
                PlayerPrefs.SetInt(Key, id);
                return id;
            }
        }
    }
}
