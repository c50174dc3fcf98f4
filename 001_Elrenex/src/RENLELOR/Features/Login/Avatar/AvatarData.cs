/*
 * Serializable record of one avatar: id, name, model file URL and thumbnail URL.
 */
using System;


namespace RENLELOR.Features.Login.Avatar
{
    [Serializable]
    public class AvatarData
    {
        public int id;
        public string avatar_name;
        public string file_url;
        public string thumbnail_url;
    }
}
