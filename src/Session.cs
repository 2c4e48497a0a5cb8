/*
 * Tracks two timed exchanges. The local one covers requests this side sends and the replies it
 * receives; the remote one covers requests received and replies sent. Each side moves from idle to
 * request to response, and falls into timeout or error when a step comes later than WaitTime or a
 * reply keeps going past KeepTime. State changes only when the event methods or waitRespone are
 * called; nothing runs on a timer. PackResolve drives the local side in the order CloseLocal,
 * SendRequest, then RecvRespone for each received byte.
 */
using System;

namespace MotorAccess
{
    class Session
    {
        /// <summary>
        /// A byte within 5 ms of the previous one counts as busy.
        /// </summary>
        private const int BUSYWAIT = 5;
        
        public enum _SESSIONSTATE
        {
            SESSION_IDLE = 0,
            SESSION_REQU,
            SESSION_RESP,
            SESSION_TIMEOUT,
            SESSION_ERROR
        };

        private _SESSIONSTATE _locSession;
        private _SESSIONSTATE _rmtSession;

        private int _wait = 100;
        public int locRequWait
        {
            get
            {
                return _locRequWait;
            }
        }
        public int rmtRequWait
        {
            get
            {
                return _rmtRequWait;
            }
        }
        private int _keep = 500;
        private int _rmtRequWait = 0;
        private int _locRequWait = 0;
        private DateTime _recvmark = DateTime.MinValue;
        private DateTime _sendmark = DateTime.MinValue;
        private DateTime _locmark = DateTime.MinValue;
        private DateTime _rmtmark = DateTime.MinValue;

        public bool RecvBusy
        {
            get { return (DateTime.Now - _recvmark).TotalMilliseconds < BUSYWAIT; }
        }
        public bool SendBusy
        {
            get { return (DateTime.Now - _sendmark).TotalMilliseconds < BUSYWAIT; }
        }
        public int WaitTime
        {
            get { return _wait; }
            set
            {
                // Values of 10 ms or less are ignored and the previous wait is kept.
                if (value > 10) _wait = value;
            }
        }
        public int KeepTime
        {
            get { return _keep; }
            set
            {
                // Zero or negative values are ignored.
                if (value > 0) _keep = value;
            }
        }

        /// <summary>
        /// Timeout is applied when this is read: a request older than WaitTime turns into
        /// SESSION_TIMEOUT here.
        /// </summary>
        public bool waitRespone
        {
            get
            {
                if (_locSession == _SESSIONSTATE.SESSION_REQU)
                {
                    if ((DateTime.Now - _locmark).TotalMilliseconds > _wait)
                        _locSession = _SESSIONSTATE.SESSION_TIMEOUT;
                }
                return _locSession == _SESSIONSTATE.SESSION_REQU;
            }
        }

        /// <summary>
        /// True once the first reply byte has arrived within WaitTime of the request.
        /// </summary>
        public bool rmtResponed
        {
            get
            {
                return _locSession == _SESSIONSTATE.SESSION_RESP;
            }
        }

        public bool rmtResponActive
        {
            get { if (_locSession != _SESSIONSTATE.SESSION_RESP) return false; else return RecvBusy; }
        }

        public void CloseLocal()
        {
            _locSession = _SESSIONSTATE.SESSION_IDLE;
        }

        public void CloseRemote()
        {
            _rmtSession = _SESSIONSTATE.SESSION_IDLE;
        }

        public void Close()
        {
            CloseLocal();
            CloseRemote();
        }

        public void RecvRequest()
        {
            _recvmark = DateTime.Now;
            if (_rmtSession != _SESSIONSTATE.SESSION_REQU)
            {
                TimeSpan ts = DateTime.Now - _rmtmark;
                // This is the time between the starts of two remote requests, and 0 for the first
                // one.
                _rmtRequWait = _rmtmark == DateTime.MinValue ? 0 : (int)ts.TotalMilliseconds;
                _rmtmark = DateTime.Now;
                _rmtSession = _SESSIONSTATE.SESSION_REQU;
            }
            else if (_rmtSession == _SESSIONSTATE.SESSION_REQU)
            {
                if ((DateTime.Now - _rmtmark).TotalMilliseconds > _wait)
                    _rmtSession = _SESSIONSTATE.SESSION_ERROR;
            }
        }

        public void SendRespone()
        {
            _sendmark = DateTime.Now;
            if (_rmtSession == _SESSIONSTATE.SESSION_REQU)
            {
                if ((DateTime.Now - _rmtmark).TotalMilliseconds > _wait)
                    _rmtSession = _SESSIONSTATE.SESSION_TIMEOUT;
                else
                {
                    _rmtmark = DateTime.Now;
                    _rmtSession =_SESSIONSTATE.SESSION_RESP;
                }
            }
            else if (_rmtSession == _SESSIONSTATE.SESSION_RESP)
            {
                // A reply still being sent more than KeepTime after it began is marked as an
                // error.
                if ((DateTime.Now - _rmtmark).TotalMilliseconds > _keep)
                    _rmtSession = _SESSIONSTATE.SESSION_ERROR;
            }
        }

        public void SendRequest()
        {
            _sendmark = DateTime.Now;
            if (_locSession != _SESSIONSTATE.SESSION_REQU)
            {
                _locmark = DateTime.Now;
                _locSession = _SESSIONSTATE.SESSION_REQU;
            }
            else if (_locSession == _SESSIONSTATE.SESSION_REQU)
            {
                // A repeated request after WaitTime with no reply is an error. The serial code
                // avoids this by calling CloseLocal before each send.
                if ((DateTime.Now - _locmark).TotalMilliseconds > _wait)
                    _locSession = _SESSIONSTATE.SESSION_ERROR;
            }
        }

        public void RecvRespone()
        {
            _recvmark = DateTime.Now;
            if (_locSession == _SESSIONSTATE.SESSION_REQU)
            {
                TimeSpan ts = DateTime.Now - _locmark;
                // Example: with WaitTime 100, a first byte after 30 ms gives SESSION_RESP and
                // locRequWait 30. After 150 ms it gives SESSION_TIMEOUT, and rmtResponed stays
                // false.
                _locRequWait = (int)ts.TotalMilliseconds;
                if (_locRequWait > _wait)
                    _locSession = _SESSIONSTATE.SESSION_TIMEOUT;
                else
                {
                    // From here _locmark marks the start of the reply, and KeepTime is measured
                    // from it.
                    _locmark = DateTime.Now;
                    _locSession = _SESSIONSTATE.SESSION_RESP;
                }
            }
            else if (_locSession == _SESSIONSTATE.SESSION_RESP)
            {
                if ((DateTime.Now - _locmark).TotalMilliseconds > _keep)
                    _locSession = _SESSIONSTATE.SESSION_ERROR;
            }
        }
    }
}
