/*
 * In-process publish and subscribe: observers register a name and a callback, and posting a name
 * calls every matching callback in registration order with one shared Notification carrying
 * sender, error and userInfo. Registrations live in a list on each NotificationCenter,
 * defaultCenter is a shared static instance, and entries stay until removeObserver drops them by
 * observer reference.
 */
using System;
using System.Collections.Generic;

public class Notification
{
    string m_name;
    object m_sender;
    Error m_error;
    Dictionary m_userInfo;

    #region public API

    public string name
    {
        get { return m_name; }
        set { m_name = value; }
    }

    public Object sender
    {
        get { return m_sender; }
        set { m_sender = value; }
    }

    public Error error
    {
        get { return m_error; }
        set { m_error = value; }
    }

    public Dictionary userInfo
    {
        get { return m_userInfo; }
        set { m_userInfo = value; }
    }

    #endregion
}

/**
 NotificationCenter for Unity.
 http://iphonedevwiki.net/index.php/NotificationCenter#NSNotificationCenter
*/

public class NotificationCenter
{
    //
    // public API
    //

    public class Observer
    {
        public delegate void METHOD(Notification aNotification);

        public string name;
        /// <summary>
        /// Used only to find registrations in removeObserver, where it is compared by reference.
        /// </summary>
        public object observer;
        public METHOD method;
    }

    List<Observer> m_observersContainer = new List<Observer>();

    //
    // public API
    //

    // default center is a singleton
    public static NotificationCenter defaultCenter = new NotificationCenter();

    public NotificationCenter()
    {
    }

    // add observer
    public void addObserver(Object observer, string name, Observer.METHOD method)
    {
        // Duplicates are not checked, so registering the same observer and name twice calls its
        // method twice per post.
        Observer aNewObserver = new Observer();
        aNewObserver.name = name;
        aNewObserver.observer = observer;
        aNewObserver.method = method;

        m_observersContainer.Add(aNewObserver);
    }

    // notify
    public void postNotification(string name, Object sender, Error error = null, Dictionary userInfo = null)
    {
        Notification aNotification = null;

        // Count is read on each pass, so observers added by a callback during a post are also
        // visited in that post.
        for (int i = 0; i < m_observersContainer.Count; ++i)
        {
            Observer observer = m_observersContainer[i];

            // create notification only if we have at least one observer
            // prevent null dictionary exception
            if (aNotification == null)
            {
                // Built on the first pass whether or not that observer matches, then shared by
                // every matching callback, so changes one callback makes to it are seen by later
                // ones.
                aNotification = new Notification();
                aNotification.name = name;
                aNotification.sender = sender;
                aNotification.error = error;
                aNotification.userInfo = userInfo;
            }

            // Names match with ordinal, case-sensitive string equality.
            if (observer.name.Equals(name))
            {
                observer.method(aNotification);
            }
        }
    }

    // remove observer
    public void removeObserver(object observer, string name = null)
    {
        // Removes every registration of observer, or only those under name when one is given; e.g.
        // with [A:x, A:y, B:x], removeObserver(A) leaves [B:x] and removeObserver(A, y) leaves
        // [A:x, B:x].
        int i = 0;
        while (i < m_observersContainer.Count)
        {
            Observer anObserver = m_observersContainer[i];
            if (anObserver.observer == observer)
            {
                if (name != null && !anObserver.name.Equals(name))
                {
                    i++;
                }
                else
                {
                    // i is not advanced here because RemoveAt shifts the next entry into slot i.
                    m_observersContainer.RemoveAt(i);
                }
            }
            else
            {
                i++;
            }
        }
    }
};
