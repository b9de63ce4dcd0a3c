/*
 * Carries a Session as the payload of session events.
 */
namespace VallaNo.Windows.Security
{
    using System;

    public class SessionEventArgs : EventArgs<Session>
    {
        public SessionEventArgs(Session session)
            : base(session)
        {
        }   
    }
}
