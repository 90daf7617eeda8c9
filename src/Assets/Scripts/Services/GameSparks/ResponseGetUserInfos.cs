using System.Collections.Generic;

namespace Services.GameSparks
{
    // User_GetInfos response: the player's account infos
    public class ResponseGetUserInfos : ResponseBase<ResponseGetUserInfos>
    {
        public UserInfos infos;

        public ResponseGetUserInfos() : base("scriptData", true) { }

        public override ResponseGetUserInfos FromDefault()
        {
            infos = new UserInfos();
            return this;
        }

        public override ResponseGetUserInfos FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (!CheckRC(dictRoot))
            {
                return FromDefault();
            }

            object tmp;
            dictRoot.TryGetValue("infos", out tmp);
            infos = new UserInfos().FromJsonDict(tmp as Dictionary<string, object>);

            IsValid = true;
            return this;
        }
    }
}
