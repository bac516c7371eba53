/*
 * Maps the integer command IDs that commands write into TrueSync input slot 0 to command objects
 * and types. The two methods use the same switch and must be kept in step. IDs outside the enum
 * fall back to the base PlayerCommand with player ID 0, whose InitializeCommand and ExecuteCommand
 * return false.
 */
using System;
using UnityEngine;

/// <summary>
/// Factory class for mapping command IDs to command objects.
/// </summary>
public class PlayerCommandFactory
{
    /// <summary>
    /// Only REGISTER_PLAYER has a set value. The others count up from it, so ESTABLISH_CONNECTION
    /// is 2 and APPLY_CARD_TO_MAP is 7. Inserting a member in the middle changes every later ID
    /// that the command classes write and read.
    /// </summary>
    public enum PLAYER_COMMAND_IDS {
        REGISTER_PLAYER = 1,
        ESTABLISH_CONNECTION,
        REMOVE_CONNECTION,
        APPLY_CARD_ON_PROVINCE,
        APPLY_CARD_TO_CONNECTION,
        REGISTER_PLAYER_LEADERBOARD_DATA,
        APPLY_CARD_TO_MAP
    }

    /// <summary>
    /// Gets an empty player command instance for a certain ID.
    /// </summary>
    /// <returns>The player command.</returns>
    /// <param name="commandID">Command identifier.</param>
    public static PlayerCommand GetPlayerCommand (int commandID)
    {
        // The parameterless constructors of these command classes read their fields from
        // TrueSyncInput, so the result holds the current input's values.
        switch (commandID) {
            case (int) PLAYER_COMMAND_IDS.REGISTER_PLAYER:
                return new RegisterPlayerNameCommand();
            case (int) PLAYER_COMMAND_IDS.ESTABLISH_CONNECTION:
                return new EstablishConnectionCommand();
            case (int) PLAYER_COMMAND_IDS.REMOVE_CONNECTION:
                return new RemoveConnectionCommand();
            case (int) PLAYER_COMMAND_IDS.APPLY_CARD_ON_PROVINCE:
                return new ApplyCardToProvinceCommand();
            case (int) PLAYER_COMMAND_IDS.APPLY_CARD_TO_CONNECTION:
                return new ApplyCardToConnectionCommand();
            case (int) PLAYER_COMMAND_IDS.REGISTER_PLAYER_LEADERBOARD_DATA:
                return new RegisterPlayerLeaderboardDataCommand();
            case (int) PLAYER_COMMAND_IDS.APPLY_CARD_TO_MAP:
                return new ApplyCardToMapCommand();
            default:
                // For example 0 or 8 lands here.
                return new PlayerCommand(0);
        }
    }

    /// <summary>
    /// Gets the player command type.
    /// </summary>
    /// <returns>The player command type.</returns>
    /// <param name="commandID">Command identifier.</param>
    public static Type GetPlayerCommandType (int commandID)
    {
        // Must list the same IDs and classes as GetPlayerCommand.
        switch (commandID) {
            case (int) PLAYER_COMMAND_IDS.REGISTER_PLAYER:
                return typeof(RegisterPlayerNameCommand);
            case (int) PLAYER_COMMAND_IDS.ESTABLISH_CONNECTION:
                return typeof(EstablishConnectionCommand);
            case (int) PLAYER_COMMAND_IDS.REMOVE_CONNECTION:
                return typeof(RemoveConnectionCommand);
            case (int) PLAYER_COMMAND_IDS.APPLY_CARD_ON_PROVINCE:
                return typeof(ApplyCardToProvinceCommand);
            case (int) PLAYER_COMMAND_IDS.APPLY_CARD_TO_CONNECTION:
                return typeof(ApplyCardToConnectionCommand);
            case (int) PLAYER_COMMAND_IDS.REGISTER_PLAYER_LEADERBOARD_DATA:
                return typeof(RegisterPlayerLeaderboardDataCommand);
            case (int) PLAYER_COMMAND_IDS.APPLY_CARD_TO_MAP:
                return typeof(ApplyCardToMapCommand);
            default:
                return typeof(PlayerCommand);
        }
    }
}
