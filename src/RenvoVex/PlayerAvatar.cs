using UnityEngine;

namespace RenvoVex
{
	/// <summary>
	/// The character model a player wears: a copy of the toy's prefab placed under the player.
	/// </summary>
	public class PlayerAvatar : MonoBehaviour
	{
		/// <summary>
		/// The model under the player, or null before one is selected.
		/// </summary>
		public GameObject current;

		/// <summary>
		/// Replaces the current model by a copy of the toy prefab at the player's feet, then lets
		/// the player take it on.
		/// </summary>
		public void Select(GameObject characterToyPrefab)
		{
			if (current != null)
			{
				Destroy(current);
			}

			current = Instantiate(characterToyPrefab, transform.position, transform.rotation);
			current.transform.parent = transform;

			PlayerOwner owner = GetComponent<PlayerOwner>();
			if (owner != null)
			{
				owner.OnAvatarAttach();
			}
		}
	}
}
