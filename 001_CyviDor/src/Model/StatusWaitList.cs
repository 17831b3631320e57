/*
 * Holds a wait-list entry's status as three independent flags, all set by the constructor; nothing
 * stops more than one being true.
 */
namespace albeVik.Model
{
    public class StatusWaitList
    {
        public bool canceled { get;  set; }
        public bool notified { get;  set; }
        public bool seated { get;  set; }

        public StatusWaitList(
            bool canceled,
            bool notified,
            bool seated
            ){
            this.canceled = canceled;
            this.notified = notified;
            this.seated = seated;
        }
    }
   
}
