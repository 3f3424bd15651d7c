/*
 * Defines equipment proficiencies as single-bit flags, so any set of them fits in one int, joined
 * with bitwise OR and tested with AND.
 */
using System;

[Flags]
public enum Proficiency
{
    /// <summary>
    /// Zero stands for the empty set, and HasFlag(None) is true for every value.
    /// </summary>
    None = 0,
    
    Cloth = 1 << 0,      // 1
    Leather = 1 << 1,    // 2
    Plate = 1 << 2,      // 4
    DualWield = 1 << 3,  // 8
    Sword = 1 << 4,      // 16
    Axe = 1 << 5,        // 32
    Mace = 1 << 6,       // 64
    Dagger = 1 << 7,     // 128
    
    Wand = 1 << 8,       // 256
    Polearm = 1 << 9,    // 512
    Sword2H = 1 << 10,   // 1024
    Axe2H = 1 << 11,     // 2048
    Mace2H = 1 << 12,    // 4096
    Staff = 1 << 13,     // 8192
    Bow = 1 << 14,       // 16384
    Shield = 1 << 15,    // 32768
    /// <summary>
    /// Bits 0 through 16 are all used, so every member OR'd together equals 131071.
    /// </summary>
    Orb = 1 << 16        // 65536

}
