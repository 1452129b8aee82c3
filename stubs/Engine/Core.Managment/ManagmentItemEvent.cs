// Stand-in for the engine platform's management model (Core.Managment): the event flags of a managed object.
using System;

namespace Core.Managment
{
    /// <summary>
    /// Флаги событий объекта управления. Наборы имен, по которым их читают служба (010) и мост агента (001),
    /// занимают разные биты; NORMAL не ноль, иначе HasFlag(NORMAL) был бы всегда истинным.
    /// </summary>
    [Flags]
    public enum ManagmentItemEvent : long
    {
        WarningGuard = 1L << 0,
        WarningPanic = 1L << 1,
        WarningCompulsion = 1L << 2,
        WarningFire = 1L << 3,
        WarningFireAttension = 1L << 4,
        WarningTechnological = 1L << 5,
        Break = 1L << 6,
        DelaysGuardOn = 1L << 7,
        DelaysDelay = 1L << 8,
        DelaysReGuard = 1L << 9,
        DisrepairsDisrepair = 1L << 10,
        DisrepairsBreaking = 1L << 11,
        DisrepairsRound = 1L << 12,
        Activation = 1L << 13,
        Block = 1L << 14,
        ExtiguisherZoneFire = 1L << 15,
        SuccessfulStart = 1L << 16,

        FIRE = 1L << 17,
        NORMAL = 1L << 18,
        ATTENTION = 1L << 19,
        EMERGENCY = 1L << 20,
        EMERGENCY_2 = 1L << 21,
        EMERGENCY_3 = 1L << 22,
        EMERGENCY_4 = 1L << 23,
        EMERGENCY_5 = 1L << 24,
        EMERGENCY_6 = 1L << 25,
        EMERGENCY_7 = 1L << 26,
        EMERGENCY_8 = 1L << 27,
        EMERGENCY_9 = 1L << 28,
        EMERGENCY_10 = 1L << 29,
        EMERGENCY_11 = 1L << 30,
        EMERGENCY_12 = 1L << 31,
        EMERGENCY_13 = 1L << 32,
        EMERGENCY_14 = 1L << 33
    }
}
