/*
 * Holds Channel objects in a typed list built on CollectionBase. Every write through List passes
 * OnValidate, which refuses objects whose runtime type is not exactly Channel, while the insert,
 * remove and set hooks do nothing more.
 */
using System;
using System.Collections;

namespace DormeVex.Forms.Graph
{
    public class ChannelCollection : CollectionBase
    {
        public Channel this[int index]
        {
            get { return (Channel)List[index]; }
            // Assigning through List runs OnValidate on the new value before it is stored.
            set { List[index] = value; }
        }

        public int Add(Channel value)
        {
            // A null channel is refused here; otherwise the index where the channel was stored is
            // returned.
            if (value == null)
                throw new ArgumentNullException();

            return (List.Add(value));
        }

        public int IndexOf(Channel value)
        {
            return (List.IndexOf(value));
        }

        public void Insert(int index, Channel value)
        {
            // A null channel or an index at or past Count is skipped without an exception, so this
            // cannot append at the end; Add does that.
            if ((value != null) && (index < List.Count))
                List.Insert(index, value);
        }

        public void Remove(Channel value)
        {
            // A null channel is ignored, while a channel that is not present throws
            // ArgumentException.
            if (value != null)
            {
                // Membership is checked by Contains, and the entry removed is the first one
                // equal to the given channel.
                if (!List.Contains(value))
                    throw new ArgumentException();

                for (int count = 0; count < List.Count; count++)
                    if (value.Equals(List[count]))
                    {
                        List.RemoveAt(count);
                        return;
                    }
            }
        }

        public bool Contains(Channel value)
        {
            return (List.Contains(value));
        }

        protected override void OnInsert(int index, object value) { }
        protected override void OnRemove(int index, object value) { }
        protected override void OnSet(int index, object oldValue, object newValue) { }

        protected override void OnValidate(object value)
        {
            // Exact types are compared, so an instance of a class derived from Channel is refused.
            if (value.GetType() != Type.GetType("DormeVex.Forms.Graph.Channel"))
                throw new ArgumentException();
        }

        public static void CopyTo(ChannelCollection collection, int index)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");

            if ((index < 0) || (index >= collection.Count))
                throw new ArgumentOutOfRangeException("index");

            throw new InvalidOperationException();
        }
    }
}
