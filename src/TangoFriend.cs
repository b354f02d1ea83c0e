/*
 * Holds a friend's name, last name, id, photo link and whether the app is installed. SafeName
 * returns "I" when the first name is null, empty or only whitespace.
 */
using UnityEngine;

public class TangoFriend
{
    public string name;
    public string lastName;
    public string id;
    public string photoUrl;
	public bool appInstalled;
    public TangoFriend(string name, string id, string photoUrl, bool appInstalled, string lastName="")
    {
        this.name = name;
        this.lastName = lastName;
        this.id = id;
        this.photoUrl = photoUrl;
		this.appInstalled = appInstalled;
    }

    public string SafeName
    {
        get
        {
            if (string.IsNullOrEmpty(name)) { return "I"; }
            if (name.Trim() == string.Empty) { return "I"; }
            return name;
        }
    }

    
}
