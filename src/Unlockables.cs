using System;
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Tracks unlock counts per item and saves them as 17-byte records keyed by the MD5 of nameID.
/// </summary>
public class Unlockables : MonoBehaviour
{
    private static string UNLOCKABLE_CELL = "UNLOCKABLE-PROGRESS";


    [Serializable]
    public class Unlockable
    {
        public string           nameID = string.Empty;
        public Sprite           icon;
        public int              unlockedCount;
        /// <summary>
        /// alwaysCount counts toward isUnlocked and totalUnlocked but is never saved; unlockedCount
        /// is capped at maxCount - alwaysCount.
        /// </summary>
        public int              alwaysCount; // Always regarded as a starting unlockedCount, not even saved
        public int              maxCount; // Represents the total number of any item you could have possibly gotten


        public bool isUnlocked
        {
            get { return alwaysCount > 0 || unlockedCount > 0; }
        }

        public bool isFullUnlocked
        {
            get { return unlockedCount >= maxUnlockedCount; }
        } // This checks if the number of unlocked items is equal to the total possible, not including the always unlocked

        public int totalUnlocked
        {
            // For example alwaysCount 2, unlockedCount 5, maxCount 6 gives 6.
            get { return Mathf.Clamp( alwaysCount + unlockedCount, 0, maxCount ); }
        } // The total number of unlocked items, counting the alwaysCount and unlockedCount, capped at the maxCount

        public int maxUnlockedCount
        {
            get { return Mathf.Max( maxCount - alwaysCount, 0 ); }
        } // The maximum possible number of unlocked items if all were unlocked by the player, not counting the alwaysCount
    }

    /// <summary>
    /// Wraps System.Guid with value equality so it can key the load dictionary.
    /// </summary>
    private class GUID : System.IComparable
    {
        public System.Guid data;

        public GUID( System.Guid data )
        {
            this.data = data;
        }


        public int CompareTo( object obj )
        {
            if ( obj == null )
                throw new ArgumentNullException ( "Can't compare with null" );
            // The cast throws InvalidCastException for other types, so the null check below cannot
            // fire.
            GUID inst = ( GUID ) obj;
            if ( inst == null )
                throw new ArgumentException ( "Can only compare to other GUID objects" );
            return data.CompareTo ( inst.data );
        }


        public override bool Equals( object obj )
        {
            if ( obj == null || ( !( obj is GUID ) ) )
                return false;

            return data.Equals ( ( ( GUID ) obj ).data );
        }


        public override int GetHashCode( )
        {
            return data.GetHashCode ( );
        }
    }

    public List<Unlockable> unlockableItems = new List<Unlockable>( );


    void Start( )
    {
        LoadUnlockData( );
    }

    /// <summary>
    /// Gets a list of unlocked items
    /// </summary>
    public Unlockable[] GetUnlockedItems( )
    {
        var list = new List<Unlockable>( );

        for (var i = 0; i < unlockableItems.Count; ++i)
        {
            if ( unlockableItems[ i ].isUnlocked )
                list.Add( unlockableItems[ i ] );
        }

        return list.ToArray( );
    }

    /// <summary>
    /// Gets the "is unlocked" value of the given name ID
    /// </summary>
    public bool IsItemUnlocked( string nameID )
    {
        var item = GetUnlockableItem( nameID );
        if ( item != null )
            return item.isUnlocked;
        return false;
    }

    public int GetItemUnlockedCount( string nameID )
    {
        var item = GetUnlockableItem( nameID );
        if ( item != null )
            return item.totalUnlocked;
        return 0;
    }

    /// <summary>
    /// count may be negative; the result stays within 0..maxUnlockedCount, and an unknown nameID is
    /// ignored.
    /// </summary>
    public void UnlockItem( string nameID, int count = 1 )
    {
        var item = GetUnlockableItem( nameID );
        if ( item != null )
        {
            // Increment unlocked count not counting any items that are already always unlocked
            item.unlockedCount += count;
            item.unlockedCount = Mathf.Clamp( item.unlockedCount, 0, item.maxUnlockedCount );
        }
    }

    public Unlockable GetUnlockableItem( string nameID )
    {
        for (var i = 0; i < unlockableItems.Count; ++i)
        {
            // Ordinal, case-sensitive match; the first item with that name wins.
            if ( string.Compare( unlockableItems[ i ].nameID, nameID ) == 0 )
                return unlockableItems[ i ];
        }

        return null;
    }


    /// <summary>
    /// Each record is 16 hash bytes and 1 count byte. The cast keeps only the low 8 bits, so counts
    /// above 255 wrap (256 is saved as 0).
    /// </summary>
    public void SaveUnlockData( )
    {
        var i_dataSize = 17; // Number of bytes representing GUID, length of 16 bytes and 1 byte to represent the counter, taken as an int but cast to byte anyway
        var i_bufferSize = i_dataSize * unlockableItems.Count;
        var buffer = new byte[ i_bufferSize ];

        for (int i = 0; i < unlockableItems.Count; ++i)
        {
            // Create hash of the string name
            var hasher = new MD5CryptoServiceProvider( );
            var bytes = Encoding.UTF8.GetBytes( unlockableItems[ i ].nameID );
            var bytes_hashAsIs = hasher.ComputeHash( bytes );
            var b_unlockedCount = ( byte ) unlockableItems[ i ].unlockedCount;

            var stagingBuffer = new byte[ i_dataSize ];
            Buffer.BlockCopy( bytes_hashAsIs, 0, stagingBuffer, 0, 16 );
            stagingBuffer[ 16 ] = b_unlockedCount;

            // Copy back on the main buffer
            Buffer.BlockCopy( stagingBuffer, 0, buffer, i * i_dataSize, i_dataSize );
        }

        // Overwrites the whole cell; items absent from the list lose their saved progress.
        Storage.Upload( UNLOCKABLE_CELL, buffer );


        Storage.QueueSynchronize( );
    }

    public void LoadUnlockData( )
    {
        if ( Storage.DoesCellExist( UNLOCKABLE_CELL ) )
        {
            // Get the buffer and if it exists
            byte[] buffer = null;
            if ( Storage.TryGetCellData( UNLOCKABLE_CELL, out buffer ) )
            {
                // Generate dictionary of MD5 codes
                var dictionary = new Dictionary<GUID, Unlockable>( );
                for (var i = 0; i < unlockableItems.Count; ++i)
                {
                    // Create hash of the string name
                    var hasher = new MD5CryptoServiceProvider( );
                    var bytes = Encoding.UTF8.GetBytes( unlockableItems[ i ].nameID );
                    var bytes_hashAsIs = hasher.ComputeHash( bytes );
                    // The Guid holds the same 16 hash bytes that Save writes, so the keys match
                    // when read back.
                    var bytes_asGuid = new System.Guid( bytes_hashAsIs );

                    // Two items with the same nameID give the same key and Add throws.
                    dictionary.Add( new GUID( bytes_asGuid ), unlockableItems[ i ] );
                }


                var i_bufferSize = buffer.Length;
                var i_dataSize = 17; // 16 bytes for guid, 1 bytes for counter
                // Trailing bytes that do not fill a whole 17-byte record are ignored.
                var i_dataCount = i_bufferSize / i_dataSize;
                for (var i = 0; i < i_dataCount; ++i)
                {
                    // Parse key and value
                    var key_bytes = new byte[ 16 ];
                    Buffer.BlockCopy( buffer, i * i_dataSize, key_bytes, 0, 16 );
                    var value = buffer[ ( i * i_dataSize ) + 16 ];

                    // Convert key to GUID
                    var key_guid = new Guid( key_bytes );
                    var key_guid_obj = new GUID( key_guid );

                    // If key exists in list, set unlocked count
                    // Don't set to maxCount because the maxUnlockedCount represents the maximum number of items that could be unlocked by the player, disregarding the alwaysCount
                    Unlockable outUnlockable = null;
                    // Records for unknown names are skipped, and items with no record keep their
                    // current count.
                    if ( dictionary.TryGetValue( key_guid_obj, out outUnlockable ) )
                        outUnlockable.unlockedCount = Mathf.Clamp( ( int ) value, 0, outUnlockable.maxUnlockedCount );
                }
            }
        }
    }
}
