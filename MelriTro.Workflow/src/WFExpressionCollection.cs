/*
 * An ArrayList that hands its items back as WFExpression, giving the expression tree a typed list
 * such as the arguments of a function call.
 */
using System.Resources;
using System.Reflection;
using System.Collections;

namespace MelriTro.Workflow
{
    public class WFExpressionCollection : ArrayList
    {
        static ResourceManager rm = new ResourceManager("ZenteVex.WorkFlow.WorkFlowDef", Assembly.GetExecutingAssembly());

        public WFExpressionCollection() : base()
        {
        }

        public new WFExpression this[int index]
        {
            get
            {
                // Throws InvalidCastException if an item that is not a WFExpression was added
                // through the inherited ArrayList members.
                return (WFExpression)base[index];
            }
            set
            {
                base[index] = value;
            }
        }

        public int Add(WFExpression value)
        {			
            return base.Add(value);
        }
    }
}
