/*
 * Numbers each kind of command with an explicit int code from 0 to 18. The kinds cover the
 * heartbeat, exit and PC lock, restart, log-off and shutdown actions, client login and name
 * checks, and session joins.
 */
namespace DiscoFramework
{
    public enum CommandType : int
    {
        HeartBeat = 0,
        UserExit = 1,
        UserExitWithTimer = 2,
        PCLock = 3,
        PCLockWithTimer = 4,
        PCRestart = 5,
        PCRestartWithTimer = 6,
        PCLogOFF = 7,
        PCLogOFFWithTimer = 8,
        PCShutDown = 9,
        PCShutDownWithTimer = 10,
        Message = 11,

        ClientLoginInform = 12,
        ClientLogOffInform = 13,
        IsNameExists = 14,
        SendClientList = 15,

        // free command
        FreeCommand = 16,

        ReconnectionMessageAck = 17,

        JoinGlobalTelepointerSession = 18
    }
}
