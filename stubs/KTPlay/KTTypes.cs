// Stand-in for the KTPlay SDK's data types KTUser, KTError, KTPlayReward, KTPlayRewardsItem (outside SDK,
// not rebuilt): plain holders of the fields the game reads.
using System.Collections;

public class KTUser
{
    public string userId;
    public string headerUrl;
    public string nickname;
    public int gender;
    public long score;
    public long rank;
    public string snsUserId;
    public string loginType;
    public string gameUserId;
    public string scoreTag;
    public long originScore;
    public bool needPresentNickname;
    public bool isNicknameChanged;
}

public class KTError
{
}

public class KTPlayReward
{
    public ArrayList items = new ArrayList();
    public string messageId;
    public string ktUserId;
    public string gameUserId;
}

public class KTPlayRewardsItem
{
    public string name;
    public string typeId;
    public long value;
}
