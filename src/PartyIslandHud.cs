/*
 * Manages the party-island HUD: a spawn bar and a choices bar that are never shown together, plus
 * left and right navigation buttons. Cached flags record what is shown, so Show and Hide calls
 * happen only on changes. The HUD also remembers which bar was shown last, so ShowLastActiveBar
 * can undo a temporary hide. The navigation buttons follow PartyGroupHungryState's static
 * prompting flags each frame.
 */
using UnityEngine;

public class PartyIslandHud : MonoBehaviour
{
	public NemieSpawnBar nemieSpawnBar;
	public NemieChoicesBar nemieChoicesBar;
	public Button navLeftButton;
	public Button navRightButton;
	
	bool hudEnabled;
	bool nemieSpawnBarVisible;
	bool nemieChoicesBarVisible;
	bool nemieChoicesBarLastActive;
	/// <summary>
	/// Starts true, so ShowLastActiveBar does nothing until a bar has been shown.
	/// </summary>
	bool nemieBarsHidden = true;
	
	bool navLeftVisible;
	bool navRightVisible;
	
	public bool NavigationEnabled { get; set; }
	
	void Start()
	{
		NavigationEnabled = false;
		
		navLeftButton.Hide(false);
		navRightButton.Hide(false);
	}
	
	void Update()
	{
		// A side's nav button is hidden while a hungry group prompts on that side and shown
		// otherwise. Both buttons hide when the HUD or navigation is disabled.
		if (hudEnabled && NavigationEnabled)
		{
			if (PartyGroupHungryState.IsPromptingLeft)
			{
				if (navLeftVisible)
				{
					navLeftVisible = false;
					navLeftButton.Hide(true);
				}
			}
			else
			{
				if (!navLeftVisible)
				{
					navLeftVisible = true;
					navLeftButton.Show(true, false);
				}
			}
			
			if (PartyGroupHungryState.IsPromptingRight)
			{
				if (navRightVisible)
				{
					navRightVisible = false;
					navRightButton.Hide(true);
				}
			}
			else
			{
				if (!navRightVisible)
				{
					navRightVisible = true;
					navRightButton.Show(true, false);
				}
			}
		}
		else
		{
			if (navLeftVisible)
			{
				navLeftVisible = false;
				navLeftButton.Hide(true);
			}
			
			if (navRightVisible)
			{
				navRightVisible = false;
				navRightButton.Hide(true);
			}
		}
	}
	
	public void SetHUDState(bool enabled)
	{
		hudEnabled = enabled;
	}
	
	public void ShowSpawnBar()
	{
		if (nemieChoicesBarVisible)
		{
			nemieChoicesBar.HideBar();
			nemieChoicesBarVisible = false;
		}
		
		if (!nemieSpawnBarVisible)
		{
			nemieSpawnBar.Show(true, false);
			nemieSpawnBarVisible = true;
		}
		
		nemieChoicesBarLastActive = false;
		nemieBarsHidden = false;
	}
	
	/// <summary>
	/// Null letters reshow the bar with whatever letters it last had, which is how
	/// ShowLastActiveBar calls it.
	/// </summary>
	public void ShowChoicesBar(char[] letters = null)
	{
		if (nemieSpawnBarVisible)
		{
			nemieSpawnBar.Hide(true);
			nemieSpawnBarVisible = false;
		}
		
		if (letters != null)
		{
			nemieChoicesBar.SetLetters (letters);
		}
		
		if (!nemieChoicesBarVisible)
		{
			nemieChoicesBar.ShowBar();
			nemieChoicesBarVisible = true;
		}
		
		nemieChoicesBarLastActive = true;
		nemieBarsHidden = false;
	}
	
	public void ShowLastActiveBar()
	{
		// Restores only after a temporary hide: the bars must not be fully hidden, and neither may
		// be showing.
		if (!nemieBarsHidden && !nemieChoicesBarVisible && !nemieSpawnBarVisible)
		{
			if (nemieChoicesBarLastActive)
			{
				ShowChoicesBar(null);
			}
			else
			{
				ShowSpawnBar();
			}
		}
	}
	
	public void HideAll(bool temporary = false)
	{
		if (!nemieBarsHidden)
		{
			if (nemieChoicesBarVisible || nemieSpawnBarVisible)
			{
				nemieChoicesBar.HideBar();
				nemieSpawnBar.Hide(true);
				
				nemieChoicesBarVisible = false;
				nemieSpawnBarVisible = false;
			}
			
			// A temporary hide keeps the hidden flag clear so ShowLastActiveBar can restore the
			// last bar; a full hide sets it even while the bars are already hidden.
			if (!temporary)
			{
				nemieBarsHidden = true;
			}
		}
	}
	
	void OnNavigationLeft()
	{
		PartyActionArea partyArea = Map.CurrentArea as PartyActionArea;
		if (partyArea != null && partyArea.walkTrail != null)
		{
			// Left passes false and right passes true to the area's walk trail. Outside a party
			// area, or without a trail, nothing happens.
			partyArea.walkTrail.MakePlayerWalk(false);
		}
	}
	
	void OnNavigationRight()
	{
		PartyActionArea partyArea = Map.CurrentArea as PartyActionArea;
		if (partyArea != null && partyArea.walkTrail != null)
		{
			partyArea.walkTrail.MakePlayerWalk(true);
		}
	}
}
