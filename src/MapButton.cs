/*
 * Displays a map's name and vote count on a button. Votes the local player owns are shown in red,
 * and Disable greys the count and blocks clicks until Enable restores the colour that matches the
 * owned flag.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapButton : MonoBehaviour
{
	[SerializeField] private Button button;
	[SerializeField] private TMP_Text nameText, voteText;

	public int votes;
	public bool owned;

    private void Start()
    {
		SetVotes(0);
    }

    public void SetVotes(int count)
    {
	    voteText.text = count.ToString();
	    votes = count;
    }
    public void SetVoteOwner(bool mine)
    {
	    voteText.color = mine ? Color.red : Color.white;
	    owned = mine;
    }

    public void SetName(string name)
    {
	    nameText.text = name;
    }

    public void Enable()
    {
	    // Restores the red or white colour from the owned flag, because Disable overwrote it with
	    // grey.
	    voteText.color = owned ? Color.red : Color.white;
	    button.interactable = true;
    }

    public void Disable()
    {
	    voteText.color = Color.grey;
	    button.interactable = false;
    }
}
