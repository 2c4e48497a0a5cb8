namespace MotorAccess
{
    public class MotorSet
    {
        //-- 設定組類型, 對應 Motorset.ini 的設定區段 --//
        public enum _SET_TYPE
        {
            EN_START_SET = 0,
            EN_RUN_SET,
            EN_STOP_SET,
            EN_SPEED_SET,
            EN_RAMP_SET,
            EN_SYSTEM_SET,
            EN_VERSION_SET,
            EN_STATE_SET,
            EN_MONITOR_SET,
            EN_HALL_SET,
            EN_IO_SET
        }

        public static string[] SET_SECTION = {
            "start set",
            "run set",
            "stop set",
            "speed set",
            "ramp set",
            "system set",
            "version set",
            "state set",
            "monitor set",
            "hall set",
            "io set"
        };
    }
}
