namespace BelroTo.Common.Common
{
  public enum Bones
  {
    /// <summary>
    /// Weapon is -1 and so lies outside the 0-based skeleton indices; Default at 25 follows the
    /// last bone.
    /// </summary>
    Weapon = -1, // 0xFFFFFFFF
    /// <summary>
    /// The values 0 to 24 run in skeleton order, so inserting a bone shifts every index after it.
    /// </summary>
    COG = 0,
    Spine = 1,
    Spine1 = 2,
    Spine2 = 3,
    RClavicle = 4,
    RUpperArm = 5,
    RForearm = 6,
    RHand = 7,
    RGrip = 8,
    LClavicle = 9,
    LUpperArm = 10, // 0x0000000A
    LForearm = 11, // 0x0000000B
    LHand = 12, // 0x0000000C
    LGrip = 13, // 0x0000000D
    Neck = 14, // 0x0000000E
    Head = 15, // 0x0000000F
    Hip = 16, // 0x00000010
    RThigh = 17, // 0x00000011
    RCalf = 18, // 0x00000012
    RFoot = 19, // 0x00000013
    RToe0 = 20, // 0x00000014
    LThigh = 21, // 0x00000015
    LCalf = 22, // 0x00000016
    LFoot = 23, // 0x00000017
    LToe0 = 24, // 0x00000018
    Default = 25, // 0x00000019
  }
}
