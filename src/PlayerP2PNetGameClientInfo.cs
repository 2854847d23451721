/*
 * Holds the state of one client in a networked match; getUserName builds its shown name, falling
 * back to a numbered guest label.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerP2PNetGameClientInfo
{
    public int clientId = 0;
    public string clientIp = string.Empty;
    public string userName = "#";

    public int userNameType = 0;// 0, 1

	public int activeTime = 0;

    public int status = 0; 
    public GameObject stickObject;

    public int score = 0;

    /// <summary>
    /// An empty name with clientId 7 gives "#Guest 07"; type 0 adds a leading '#'.
    /// </summary>
    public string getUserName()
    {
        if (userName == string.Empty || userName == "#")
        {
            return string.Format("#Guest {0:D2}", clientId);
        }

        if (userNameType == 1)
        {
            return userName;
        }
        else
        {
            return '#' + userName;
        }
    }
}
