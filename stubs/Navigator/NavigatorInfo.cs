// Stand-in for the host's navigator tree model: node and child-list contracts, the node base class and its enumerator. Written from what the XY plotter calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using torneTec.Visualization.DragAndDrop;

namespace torneTec.Visualization.Navigator
{
    /// <summary>Set by the host tree on a node; the node reports its changes through it.</summary>
    public interface INavigatorInfoCallback
    {
        /// <summary>Texts, images or alert state of the node changed: repaint it and its ancestors.</summary>
        void OnContentChanged();

        /// <summary>The node's IsSelected changed.</summary>
        void OnSelectionStateChanged();
    }

    /// <summary>Set by the host tree on a child list; the list reports added or removed entries through it.</summary>
    public interface INavigatorInfosCallback
    {
        void OnCollectionChanged();
    }

    /// <summary>One node of the navigator tree, as the host tree sees it.</summary>
    public interface INavigatorInfo
    {
        IList<NavigatorItemElement> Elements { get; }

        IList<NavigatorCommand> Commands { get; }

        INavigatorInfos Children { get; }

        bool IsAlert { get; }

        bool IsSelected { get; }

        IDragDataProvider DragDataProvider { get; }

        void SetNotificationSink(INavigatorInfoCallback sink);

        void Select();

        void AddToSelection();

        void DeselectInternal();

        void OnParentContentChanged();

        void OnDragEnter(DragEventArgs e);

        void OnDragOver(DragEventArgs e);

        void OnDragLeave(EventArgs e);

        void OnDragDrop(DragEventArgs e);
    }

    /// <summary>The children of a node.</summary>
    public interface INavigatorInfos : IEnumerable<INavigatorInfo>
    {
        bool Expanded { get; set; }

        int Count { get; }

        INavigatorInfo this[int index] { get; }

        void SetNotificationSink(INavigatorInfosCallback sink);
    }

    /// <summary>An object that has a navigator node.</summary>
    public interface INavigatorInfoAccess
    {
        INavigatorInfo NavigatorInfo { get; }
    }

    /// <summary>An object that has a list of navigator nodes.</summary>
    public interface INavigatorInfosAccess
    {
        INavigatorInfos NavigatorInfos { get; }
    }

    /// <summary>Walks a child list through Count and the indexer, so it sees the list as it is at each step.</summary>
    public class NavigatorInfoEnumerator : IEnumerator<INavigatorInfo>
    {
        private readonly INavigatorInfos infos;
        private int index = -1;

        public NavigatorInfoEnumerator(INavigatorInfos infos)
        {
            this.infos = infos;
        }

        public INavigatorInfo Current => this.index >= 0 && this.index < this.infos.Count ? this.infos[this.index] : null;

        object IEnumerator.Current => this.Current;

        public bool MoveNext()
        {
            if (this.index < this.infos.Count)
            {
                this.index++;
            }

            return this.index < this.infos.Count;
        }

        public void Reset() => this.index = -1;

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Base of a navigator node: keeps the node's display elements, commands and children; the host
    /// tree paints the elements, offers the commands and sets the notification sink.
    /// </summary>
    public abstract class NavigatorInfoBase : INavigatorInfo, IDisposable
    {
        private readonly List<NavigatorItemElement> elements = new List<NavigatorItemElement>();
        private readonly List<NavigatorCommand> commands = new List<NavigatorCommand>();
        private bool disposed;

        /// <summary>The display elements, left to right (read-only view for the host tree).</summary>
        public IList<NavigatorItemElement> Elements => new ReadOnlyCollection<NavigatorItemElement>(this.elements);

        /// <summary>The commands of the node (read-only view for the host tree).</summary>
        public IList<NavigatorCommand> Commands => new ReadOnlyCollection<NavigatorCommand>(this.commands);

        public INavigatorInfos Children { get; protected set; }

        /// <summary>The callback the host tree set, or null.</summary>
        public INavigatorInfoCallback NotificationSink { get; private set; }

        /// <summary>True when a child node is in alert.</summary>
        public virtual bool IsAlert
        {
            get
            {
                INavigatorInfos children = this.Children;
                if (children != null)
                {
                    for (int i = 0; i < children.Count; i++)
                    {
                        if (children[i] != null && children[i].IsAlert)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        public virtual bool IsSelected => false;

        public virtual IDragDataProvider DragDataProvider => null;

        public bool IsDisposed => this.disposed;

        protected IList<NavigatorItemElement> ElementsInternal => this.elements;

        protected IList<NavigatorCommand> CommandsInternal => this.commands;

        /// <summary>Called by the host tree; a null sink switches the notifications off.</summary>
        public void SetNotificationSink(INavigatorInfoCallback sink) => this.NotificationSink = sink;

        public abstract void Select();

        public abstract void AddToSelection();

        public abstract void DeselectInternal();

        /// <summary>Tells the tree that the node changed and passes the change on to the children.</summary>
        public void UpdateContent()
        {
            this.NotificationSink?.OnContentChanged();
            INavigatorInfos children = this.Children;
            if (children != null)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    children[i]?.OnParentContentChanged();
                }
            }
        }

        public virtual void OnParentContentChanged()
        {
        }

        public virtual void OnDragEnter(DragEventArgs e)
        {
        }

        public virtual void OnDragOver(DragEventArgs e)
        {
        }

        public virtual void OnDragLeave(EventArgs e)
        {
        }

        public virtual void OnDragDrop(DragEventArgs e)
        {
        }

        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            (this.Children as IDisposable)?.Dispose();
            this.NotificationSink = null;
        }

        /// <summary>Content the parent shows (the alert state) changed: the tree repaints this node and its ancestors.</summary>
        protected void OnChildContentChanged() => this.NotificationSink?.OnContentChanged();
    }
}
