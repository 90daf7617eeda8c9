using System.Collections.Generic;
using System.Text;

namespace Services.GameSparks
{
    //
    // Yacht clubs response
    //
    public class ResponseGetYachtClubs : ResponseBase<ResponseGetYachtClubs>
    {
        public List<DataYachtClub> Data;

        public ResponseGetYachtClubs() : base("scriptData", true) { }

        public override ResponseGetYachtClubs FromDefault()
        {
            Data = new List<DataYachtClub>();
            return this;
        }

        public override ResponseGetYachtClubs FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (!CheckRC(dictRoot))
            {
                return FromDefault();
            }

            IsValid = true;

            object tmp;
            List<object> clubList = dictRoot.TryGetValue("res", out tmp) ? tmp as List<object> : null;
            if (clubList == null || clubList.Count == 0)
            {
                return FromDefault();
            }

            Data = new List<DataYachtClub>();
            DataYachtClub dataYachtClub;
            foreach (object item in clubList)
            {
                dataYachtClub = new DataYachtClub();
                if (dataYachtClub.FromJsonDict(item as Dictionary<string, object>))
                {
                    Data.Add(dataYachtClub);
                }
            }

            return this;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("Yacht clubs : ");
            int cnt = Data == null ? 0 : Data.Count;
            for (int i = 0; i < cnt; i++)
            {
                builder.Append("\n\t").Append(Data[i].ToString());
            }
            if (cnt == 0)
            {
                builder.Append("\n\tnone");
            }
            return builder.ToString();
        }
    }
}
