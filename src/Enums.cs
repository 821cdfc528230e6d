using UnityEngine;
using System;


/// <summary>
/// Bit flags that can be combined; Everything sets all eight low bits.
/// </summary>
[Flags]
public enum TextSpec
{
    None = 0,
    Letters = 1 << 0,
    UnicodeLetters = 1 << 1,
    Numbers = 1 << 2,
    Space = 1 << 3,
    Other = 1 << 4,

    Everything = 0xFF
}

/// <summary>
/// Bit flags, so one value can hold several touch phases.
/// </summary>
[Flags]
public enum TouchFlag
{
    Tap = 1 << 0,
    BeginTouch = 1 << 1,
    BeginDrag = 1 << 2,
    Drag = 1 << 3,
    EndDrag = 1 << 4,
    Cancel = 1 << 5,
    Miss = 1 << 6
}

public enum GUIAnimSide
{
    Left,
    Right,
    Top,
    Bottom,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,
    Center
}

public enum MCEmoteIDs
{
    Sleepy,
    Night,
    No,
    Quiet,
    Pain,
    Yes,
    Sick,
    Shy,
    Noisy,
    Please,
    Good,
    ThankYou,
    Hi,
    Bad,
    Afraid,
    Angry,
    Birthday,
    Bye,
    MyNameIs,
    ILikeYou,
    Hungry,
    Haha,
    HowAreYou,
    Cool,
    Fun,
    Friend,
    FollowMe,
    Yummy,
    Morning,
    Sad,
    IDidIt,
    Happy,

    Undefined
}


public enum EmoteIDs
{
    SayingHi,
    Happy,

    FeelingGreat1,
    FeelingGreat2,
    JumpingHigh,
    JumpingLow,
    Dancing,
    Sad,

    /// <summary>
    /// Undefined is fixed at 9999 so it stays apart from the other values.
    /// </summary>
    Undefined = 9999
}

namespace DrameMex
{
    /// <summary>
    /// The different opcodes that are used by our network communication
    /// </summary>
    public enum Opcodes : byte
    {
        /// <summary>
        /// The client will request a scene hierarchy update
        /// </summary>
        CMSG_REQUEST_HIERARCHY,

        /// <summary>
        /// The server begins a new hierarchy response packet
        /// </summary>
        SMSG_START_HIERARCHY,

        /// <summary>
        /// The server sends a stream of object-entries, describing an object in the scene
        /// </summary>
        SMSG_HIERARCHY_ENTRY,

        /// <summary>
        /// The server signifies the end of the clients request, and will send no more object-entries
        /// </summary>
        SMSG_END_HIERARCHY,

        CMSG_MOVE_OBJECT,
        CMSG_ROTATE_OBJECT,
        CMSG_SCALE_OBJECT,
        CMSG_ATTACH_OBJECT,
    }
}

namespace Analytics
{
    public enum UserGenders
    {
        Male,
        Female,
        Other,
    }
}

public enum GUIAppearAnimation
{
    None,
    Scale,
    Translate,
    ScaleAndTranslate,
    ScaleAndRotate,
    ScaleRotateAndTranslate,
}

public enum GroundTypes
{
    Snow,
    Ice,
    Grass,
    Sand,
    Wood,
    Dirt,
    Stone,
    Water,
    Unknown
}
