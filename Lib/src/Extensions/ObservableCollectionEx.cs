/*
 * An ObservableCollection whose insertions and removals can be vetoed. Before an item is added or
 * removed, an OnInsert or OnRemove handler receives the index in an ObservableParameter and may
 * set Cancel to skip the change. Add, Insert, Remove and RemoveAt all pass through these
 * overrides. The OhneEvent methods call the base implementation directly, so they bypass the veto
 * handlers, but the base collection's normal change notifications still fire.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lib.Extensions
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public event EventHandler<ObservableParameter> OnInsert;
        public event EventHandler<ObservableParameter> OnRemove;

        public ObservableCollectionEx(List<T> list)
            : base(list)
        {
        }

        public ObservableCollectionEx()
        {
        }

        public void InsertOhneEvent(int index, T item)
        {
            base.InsertItem(index, item);
        }

        public void RemoveOhneEvent(int index)
        {
            base.RemoveItem(index);
        }

        protected override void InsertItem(int index, T item)
        {
            bool cancel = false;
            if (OnInsert != null)
            {
                ObservableParameter parameter = new ObservableParameter {Index = index};

                // The item itself is passed as sender, so a handler can inspect it before deciding
                // whether to set Cancel.
                OnInsert.Invoke(item, parameter);

                cancel = parameter.Cancel;
            }

            if (!cancel)
            {
                base.InsertItem(index, item);
            }
        }

        protected override void RemoveItem(int index)
        {
            bool cancel = false;
            if (OnRemove != null)
            {
                ObservableParameter parameter = new ObservableParameter {Index = index};

                // Removal passes null as sender, so handlers learn only the index, not the item.
                OnRemove.Invoke(null, parameter);

                cancel = parameter.Cancel;
            }

            if (!cancel)
            {
                base.RemoveItem(index);
            }
        }
    }

    /// <summary>
    /// Shared between the collection and a handler: the collection writes Index, and the handler
    /// writes Cancel back.
    /// </summary>
    public class ObservableParameter
    {
        public int Index { get; set; }
        public bool Cancel { get; set; }
    }
}
