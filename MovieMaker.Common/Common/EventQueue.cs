using System;
using System.Threading.Tasks;

namespace MovieMaker.Common.Base
{
    /// <summary>
    /// Hands the newest event to the handler on a worker thread, at most once per interval;
    /// events that a newer one replaces before then are dropped.
    /// </summary>
    public class EventQueue
    {
        private readonly object m_lock = new object();
        private readonly Action<object, object> m_handler;
        private readonly int m_interval;
        private Tuple<object, object> m_pending;
        private bool m_running;

        public EventQueue(Action<object, object> handler, int interval)
        {
            m_handler = handler;
            m_interval = interval;
        }

        public void OnHandler(object sender, object args)
        {
            lock (m_lock)
            {
                m_pending = Tuple.Create(sender, args);
                if (m_running)
                {
                    return;
                }
                m_running = true;
            }
            Task.Run(() => Run());
        }

        /// <summary>
        /// Drops the event still waiting.
        /// </summary>
        public void Clear()
        {
            lock (m_lock)
            {
                m_pending = null;
            }
        }

        private async Task Run()
        {
            try
            {
                while (true)
                {
                    await Task.Delay(m_interval);
                    Tuple<object, object> item;
                    lock (m_lock)
                    {
                        item = m_pending;
                        m_pending = null;
                        if (item == null)
                        {
                            m_running = false;
                            return;
                        }
                    }
                    m_handler(item.Item1, item.Item2);
                }
            }
            catch (Exception)
            {
                // A failed handler must not leave later events waiting for a worker that is gone.
                lock (m_lock)
                {
                    m_running = false;
                }
                throw;
            }
        }
    }
}
