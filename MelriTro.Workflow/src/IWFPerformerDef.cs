using MelriTro.DAL;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using System.Collections;
using MelriTro.Workflow.Shared;

namespace MelriTro.Workflow
{
    /// <summary>
    /// The workflow performer is used to define and relate a user to a workflow. The idea is to make a generic way of defining users, groups and roles.
    /// This class is immutable, and has all the necessary information for the performer and team.
    /// </summary>
    public interface IWFPerformerDef
    {

        /// <summary>
        /// Determines if the performer belongs to a team
        /// </summary>
        bool getTeam();

        /// <summary>
        /// Gets the name of the performer.
        /// </summary>
        string getName();

        /// <summary>
        /// Gets the description of the performer.
        /// </summary>
        string getDescription();

        /// <summary>
        /// Gets the role associated with the performer
        /// </summary>
        string getRole();

        /// <summary>
        /// Gets the user associated with the performer.
        /// </summary>
        string getUser();

        /// <summary>
        /// Gets the type of the performer.
        /// </summary>
        WFPerformerType getType();

        /// <summary>
        /// Gets the hashtable optionsHash.
        /// </summary>
        Hashtable getOptionsHashtable();

        /// <summary>
        /// Gets a unique identifier for the performer.
        /// </summary>
        string getUniqueIdentifier();

        /// <summary>
        /// Gets the role resolution queue. This is the queue that is part of the role if there is one.
        /// Null means no role resolution.
        /// </summary>
        string getRoleResolution();

        /// <summary>
        /// Gets the role resolution queue arguments. This is only useful if a queue has been defined.
        /// </summary>
        string getRoleResolutionArguments();




    }
}
