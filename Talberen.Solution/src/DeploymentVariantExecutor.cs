namespace Talberen.Solution
{

    /// <summary>
    /// <para>
    /// A representation of a variant executor. 
    /// </para>
    /// <para>
    /// A role/responsibility of this class is to perform variant content 
    /// updates using content dependent implementation of an update as 
    /// described below. 
    /// </para>
    /// <para>
    /// This class declares an abstract method that a concrete subclass must
    /// implement to provide a concrete way to perform a single variant update.
    /// The implementation is based on the scanner subclass, i.e. a generic way 
    /// to update a variant value in a solution depends on the actual solution
    /// content.
    /// </para>
    /// <para>
    /// This is what's known as "Template Method" GOF pattern.
    /// </para>
    /// </summary>
    /// <seealso cref="Talberen.Solution.DeploymentVariant"/>
    public abstract class DeploymentVariantExecutor : DeploymentVariant
    {

        /// <summary>
        /// This abstract method sets the value of this executor to the specified
        /// value.
        /// </summary>
        /// <param name="theSolutionModel">
        /// A <see cref="Talberen.Solution.SolutionModel"/> containing the 
        /// solution.
        /// </param>
        /// <param name="theValue">
        /// A <see cref="System.String"/> containing the value>
        /// </param>
        internal abstract void SetValue(SolutionModel theSolutionModel, string theValue);
        /// <summary>
        /// isTemp selects the temporary copy of the file, true, or the solution's real file, false.
        /// The overload without the flag writes to the temporary copy.
        /// </summary>
        internal abstract void SetValue(SolutionModel theSolutionModel, string theValue, bool isTemp);

        /// <summary>
        /// <para>
        /// A public non-argument constructor. 
        /// </para>
        /// </summary>
        public DeploymentVariantExecutor()
        {
        }

        /// <summary>
        /// <para>
        /// A public constructor having any arguments necessary for proper 
        /// construction of this instance, if any necessary.
        /// </para>
        /// </summary>
        public DeploymentVariantExecutor(string theSummary, string theDetail, string theDefaultValue, string theSource):base(theSummary,theDetail,theDefaultValue,theSource)
        {
            
        }

    }

}
