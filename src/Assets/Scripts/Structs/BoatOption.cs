/*
 * Boat detail levels, combinable option flags where FULL sets all eight bits (0xFF), and card pack
 * codes.
 */
using System;

public enum BoatDetailLevel
{
    Small,
    Medium,
    Big
}

[Flags]
public enum BoatOptionType
{
    NONE = 0,
    foil = 0x01,
    winch = 0x02,
    radio = 0x04,
    skin = 0x08,
    hull = 0x10,
    reach = 0x20,
    light = 0x40,
    heavy = 0x80,
    FULL = foil | winch | radio | skin | hull | reach | light | heavy
}

public enum CardPackCode
{
    SOLO = 0,
    Pack5 = 1,
    Pack10 = 2,
    PackPW = 3,
}
