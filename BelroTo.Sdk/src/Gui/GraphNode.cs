/*
 * Wraps an arbitrary data object as a graph node that keeps its own parent and child collections
 * and an internal level value.
 */
using System;

namespace BelroTo.Sdk.Gui
{
    public class GraphNode
    {
        #region Constructors
        /// <summary>
        /// Both collections are created here and have private setters, so they are never null and
        /// links are added through them rather than replaced.
        /// </summary>
        public GraphNode()
        {
            Parents = new GraphNodeCollection();
            Children = new GraphNodeCollection();
        }

        public GraphNode(Object data)
            : this()
        {
            this.Data = data;
        }
        #endregion

        #region Properties

        public Object Data { get; set; }

        public GraphNodeCollection Parents { get; private set; }
        public GraphNodeCollection Children { get; private set; }

        internal Int32 Level { get; set; }
        #endregion

        #region Overrides
        public override String ToString()
        {
            // Without this check, a null Data would throw on the ToString call below.
            if (Data == null)
            {
                return "NULL";
            }
            return Data.ToString();
        }
        #endregion
    }
}
