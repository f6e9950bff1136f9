/*
 * Builds the view data for a form's process-history controls, each of which arrives as a Hashtable
 * of string attributes in fz.HistoryControls. GetProcessHistoryInfoInternal reads a control's
 * attributes and takes one of two branches. In the first, it renders every graph of the process
 * definition's serialized workflow package as a base64 image, optionally boxing active tasks and
 * collecting per-activity assignment history. In the second, it builds a flat list of all the
 * process's assignments. GetImage decodes a graph bitmap, draws the highlight boxes chosen by
 * ShouldHighlight, optionally rescales it and re-encodes it. Actor details come from IUserService
 * and are cached only for the duration of one control's build.
 */
namespace MelriTro.WF.Services.FormControlsRendering
{
    using Microsoft.Extensions.Logging;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Web;
    using MelriTro.ComposerFormPackager;
    using MelriTro.SharedInfra;
    using MelriTro.SharedInfra.IServices;
    using MelriTro.SharedInfra.Models;
    using MelriTro.WF.Interfaces;
    using MelriTro.WF.Models;
    using MelriTro.Workflow;
    using MelriTro.Workflow.Shared;
    using MelriTro.Workflow.Shared.Models.Forms;
    using Talberen.Composer;

    /// <summary>
    /// Has two entry points. One returns the control that matches a single binding and marks it as
    /// an individual request; the other returns every control that produced data.
    /// </summary>
    public class ProcessHistoryControlService : IProcessHistoryControlService
    {
        private readonly ILogger<ProcessHistoryControlService> _logger;
        private readonly FinxContext _finxContext;
        /// <summary>
        /// Asked for a configuration once per control build, using a configuration context created
        /// from _finxContext and _loggerFactory.
        /// </summary>
        private ConfigurationFactoryDefaultImpl _configurationFactoryDefaultImpl;
        private readonly ILoggerFactory _loggerFactory;
        /// <summary>
        /// Resolves assignment actor names to display name and email in both branches of
        /// GetProcessHistoryInfoInternal.
        /// </summary>
        private readonly IUserService _userService;

        public ProcessHistoryControlService(
            FinxContext finxContext,
            ILogger<ProcessHistoryControlService> logger,
            IUserService userService,
            ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl,
            ILoggerFactory loggerFactory)
        {
            _logger = logger;
            _finxContext = finxContext;
            _configurationFactoryDefaultImpl = configurationFactoryDefaultImpl;
            _loggerFactory = loggerFactory;
            _userService = userService;
        }

        /// <summary>
        /// Compares each control's "xd:binding" with binding using case-sensitive string equality,
        /// so binding must not be null. The loop does not stop at a match, so if several controls
        /// share the binding, the last one's result is returned. The result is null when nothing
        /// matches, or when the match builds nothing because currentProcess is null or the
        /// definition has no graphic package.
        /// </summary>
        public async Task<ProcessHistoryControlInfo> GetProcessHistoryFromBinding(FormZombie fz, WFProcDefModel currentProcDef, WFProcessModel currentProcess, string binding)
        {
            _logger.LogDebug("Entering");
            ProcessHistoryControlInfo historyControlInfo = null;
            foreach (Hashtable historyControl in fz.HistoryControls)
            {
                string controlBinding = (string)historyControl["xd:binding"];
                if (binding.Equals(controlBinding))
                {
                    // Passing true makes a historyType 1 control render graphs even when its
                    // GraphicType is not 0, and it stops the control's GraphicWidth/GraphicHeight
                    // from being applied.
                    historyControlInfo = await GetProcessHistoryInfoInternal(historyControl, currentProcDef, currentProcess, true);
                }
            }
            _logger.LogDebug("Exiting");
            return historyControlInfo;
        }

        /// <summary>
        /// Builds every control with individualRequest false, so a historyType 1 control with a
        /// non-zero GraphicType gets the flat assignment list instead of graphs. The list is empty
        /// when currentProcess is null or the definition has no graphic package, because every
        /// control then yields null.
        /// </summary>
        public async Task<List<ProcessHistoryControlInfo>> GetProcessHistoryInfo(FormZombie fz, WFProcDefModel currentProcDef, WFProcessModel currentProcess)
        {
            _logger.LogDebug("Entering");
            List<ProcessHistoryControlInfo> historyControlInfo = new List<ProcessHistoryControlInfo>();
            foreach (Hashtable historyControl in fz.HistoryControls)
            {
                ProcessHistoryControlInfo currentControl = await GetProcessHistoryInfoInternal(historyControl, currentProcDef, currentProcess, false);
                if (currentControl != null)
                {
                    historyControlInfo.Add(currentControl);
                }
            }
            _logger.LogDebug("Exiting");
            return historyControlInfo;
        }

        /// <summary>
        /// Returns null unless there is a current process and a non-blank WorkflowGraphicPackage.
        /// Otherwise it returns a control filled either with graphs and activity history or with
        /// AllAssignments, as chosen at the historyType check below.
        /// </summary>
        private async Task<ProcessHistoryControlInfo> GetProcessHistoryInfoInternal(Hashtable historyControl, WFProcDefModel currentProcDef, WFProcessModel currentProcess, bool individualRequest)
        {
            _logger.LogDebug("Entering");
            ProcessHistoryControlInfo currentControl = null;
            SVConfigurationContext svConfigurationContext = new SVConfigurationContext(_finxContext, _loggerFactory);
            // The configuration obtained here is built anew on every call, once per history
            // control.
            IConfiguration configuration = _configurationFactoryDefaultImpl.GetConfiguration(svConfigurationContext);
            // Per-call cache of resolved actors, shared by both branches, so an actor who appears
            // on several assignments is looked up once.
            List<UserModel> userList = new List<UserModel>();

            if (currentProcess != null)
            {
                string workflowGraphicPackage = currentProcDef.WorkflowGraphicPackage;
                // Both branches sit inside this check, so even a control that only lists
                // assignments comes back null when the definition has no graphic package.
                if (!string.IsNullOrWhiteSpace(workflowGraphicPackage))
                {
                    currentControl = new ProcessHistoryControlInfo();
                    string controlBinding = (string)historyControl["xd:binding"];
                    // Convert.ToInt32 turns a missing (null) attribute into 0 and throws
                    // FormatException on non-numeric text.
                    int graphicType = Convert.ToInt32((string)historyControl["GraphicType"]);
                    int historyType = Convert.ToInt32((string)historyControl["HistoryType"]);
                    List<WFAssignmentModel> assignments = new List<WFAssignmentModel>();
                    List<ProcessHistoryControlActivity> allActivitiesInHistory = new List<ProcessHistoryControlActivity>();

                    currentControl.GraphicType = graphicType;
                    currentControl.HistoryType = historyType;
                    currentControl.Binding = controlBinding;
                    currentControl.ItemName = currentProcess.TaskItemTitle;

                    // Example: historyType 1 with graphicType 2 takes the list branch from
                    // GetProcessHistoryInfo but the graph branch from
                    // GetProcessHistoryFromBinding. Any historyType other than 1 always takes the
                    // list branch.
                    if (historyType == 1 && (graphicType == 0 || individualRequest))
                    {
                        string graphicHeightString = (string)historyControl["GraphicHeight"];
                        string graphicWidthString = (string)historyControl["GraphicWidth"];
                        string imageUrl = (string)historyControl["ImageUrl"];
                        // These attributes count as true only when they equal the string "-1"; a
                        // missing attribute or any other value gives false.
                        bool highlightActivity = (string)historyControl["HighlightActiveTask"] == "-1";
                        bool historyInTooltips = (string)historyControl["HistoryInTooltips"] == "-1";
                        bool historyInLightBox = (string)historyControl["HistoryInLightBox"] == "-1";
                        int graphicHeight = 0;
                        int graphicWidth = 0;
                        // On a missing or non-numeric value TryParse leaves 0, which turns off the
                        // size directive further down.
                        int.TryParse(graphicHeightString, out graphicHeight);
                        int.TryParse(graphicWidthString, out graphicWidth);

                        if (highlightActivity || historyInTooltips || historyInLightBox)
                        {
                            // Assignments are loaded only when some option needs them; otherwise
                            // the list stays empty and the loop below does nothing.
                            assignments = currentProcess._WFAssignment.ToList();
                        }
                        WorkflowGraphicPackagerDirective theDirective = null;

                        #region #Highlight Activity

                        if (highlightActivity || historyInTooltips || historyInLightBox)
                        {
                            _logger.LogInformation("Active tasks will be highlighted.");
                            //Active tasks are highlighted
                            ArrayList al = new ArrayList();
                            foreach (WFAssignmentModel theAssignment in assignments)
                            {
                                // Each assignment is matched to its activity definition by the
                                // shared InternalTag.
                                WFActivityDefModel theActivityDef = currentProcDef.WFActivityDef.FirstOrDefault(a => a.InternalTag == theAssignment.InternalTag);
                                if (theAssignment.Status == WFAssignmentState.Active)
                                {
                                    _logger.LogInformation("Found an active assignment.");
                                    theActivityDef = currentProcDef.WFActivityDef.FirstOrDefault(a => a.InternalTag == theAssignment.InternalTag);
                                    al.Add(theActivityDef.Name);
                                    _logger.LogInformation("Task Name: {0}", theActivityDef.Name);
                                }
                                else if (theAssignment.Status == WFAssignmentState.Completed || theAssignment.Status == WFAssignmentState.WFSASTATE_RETURNED || theAssignment.Status == WFAssignmentState.Rejected
                                    || theAssignment.Status == WFAssignmentState.WFSASTATE_INMANAGERQUEUE)
                                {
                                    // Activities of type Xor or And whose BlockID is not -1 are
                                    // kept out of the history list. Other finished assignments are
                                    // grouped per activity.
                                    bool showHistory = true;
                                    if ((theActivityDef.Type == WFActivityType.Xor || theActivityDef.Type == WFActivityType.And) && theActivityDef.BlockID != -1)
                                    {
                                        showHistory = false;
                                    }
                                    if (((historyInLightBox || historyInTooltips) && showHistory))
                                    {
                                        // The first assignment seen for a tag creates the activity
                                        // entry, and later ones with the same tag are appended to
                                        // it. The entries keep the order in which their tags first
                                        // appear.
                                        ProcessHistoryControlActivity correspondingHistory = allActivitiesInHistory.FirstOrDefault(a => a.ActivityTag ==  theAssignment.InternalTag);
                                        if (correspondingHistory == null)
                                        {
                                            correspondingHistory = new ProcessHistoryControlActivity()
                                            {
                                                SwimlaneName = theActivityDef.Performer,
                                                Description = theActivityDef.Description,
                                                ActivityDuration = theActivityDef.Duration,
                                                ActivityTag = theActivityDef.InternalTag,
                                                ActivityType = Enum.GetName(typeof(WFActivityType), theActivityDef.Type),
                                                Name = theActivityDef.Name
                                            };
                                            allActivitiesInHistory.Add(correspondingHistory);
                                        }
                                        var historyAssignment = new ProcessHistoryControlAssignment()
                                        {
                                            AssignedDateString = SVUtility.GetUtcFormatTime(theAssignment.AssignedDate),
                                            AssignmentComment = theAssignment.Note,
                                            AssignmentState = Enum.GetName(typeof(WFAssignmentState), theAssignment.Status),
                                            CompletedDateString = SVUtility.GetUtcFormatTime(theAssignment.CompletedDate),
                                            DueDateString = SVUtility.GetUtcFormatTime(theAssignment.DueDate),
                                            ReviewDateString = SVUtility.GetUtcFormatTime(theAssignment.ReviewDate),
                                        };
                                        // A lookup that finds no user is not cached, so that actor
                                        // name is looked up again for each of its assignments.
                                        // Such an assignment keeps an empty assignee name and
                                        // email.
                                        var theActor = userList.FirstOrDefault(u => u.UserName == theAssignment.Actor);
                                        if (theActor == null)
                                        {
                                            // The awaited call's Result property holds the
                                            // resolved user, or null when none is found.
                                            theActor = (await _userService.GetByName(theAssignment.Actor)).Result;
                                            if (theActor != null)
                                            {
                                                userList.Add(theActor);
                                            }
                                        }
                                        if (theActor != null)
                                        {
                                            historyAssignment.AssigneeName = theActor.DisplayName;
                                            historyAssignment.AssigneeEmail = theActor.Email;
                                        }
                                        correspondingHistory.Assignments.Add(historyAssignment);
                                    }
                                }
                            }
                            // The directive carries the names of all active tasks. The list may be
                            // empty when nothing is active. Without highlighting there is none.
                            if (highlightActivity)
                            {
                                theDirective = new WorkflowGraphicPackagerDirective((string[])al.ToArray(typeof(string)));
                            }
                        }
                        #endregion #Highlight Activity

                        #region #size changes

                        // Size is applied only for controls built through GetProcessHistoryInfo
                        // and only when both dimensions are positive. It is added to the highlight
                        // directive if one exists; otherwise a size-only directive is created.
                        // When no directive exists at all, GetImage passes the stored graph bytes
                        // through unchanged.
                        if (graphicHeight > 0 && graphicWidth > 0 && individualRequest == false)
                        {
                            if (theDirective != null)
                            {
                                theDirective.RequestedSize = new System.Drawing.Size(graphicWidth, graphicHeight);
                            }
                            else
                            {
                                theDirective = new WorkflowGraphicPackagerDirective(new System.Drawing.Size(graphicWidth, graphicHeight));
                            }
                        }
                        #endregion #size changes

                        // The package text is deserialized into a workflow, and each of its graphs
                        // becomes one ProcessHistoryGraph in Graphs, in package order.
                        WGWorkflow theWorkflow = (WGWorkflow)SVUtility.Deserialize(typeof(WGWorkflow), workflowGraphicPackage);
                        ArrayList theImages = new ArrayList();
                        for (int i = 0; i < theWorkflow.Graphs.Length; i++)
                        {
                            ProcessHistoryGraph graphInfo = new ProcessHistoryGraph();
                            System.Drawing.Size theSize;
                            System.Drawing.SizeF theScalingSize;
                            // theSize and theScalingSize come back as the rendered image's pixel
                            // size and its ratio to the stored bitmap, which is 1 by 1 unless the
                            // image was resized.
                            var theGraphic = GetImage(theDirective, theWorkflow, i, out theSize, out theScalingSize);
                            graphInfo.GraphImage = new ProcessHistoryImageInfo()
                            {
                                ImageBytes = Convert.ToBase64String(theGraphic),
                                ImageName = theWorkflow.Graphs[i].Name,
                                Height = theSize.Height,
                                Width = theSize.Width,
                            };
                            graphInfo.GraphNodes = theWorkflow.Graphs[i].Nodes;
                            // Every graph carries the swimlanes of the whole workflow, not just
                            // its own.
                            graphInfo.GraphSwimlanes = theWorkflow.Swimlanes;
                            graphInfo.ScaleHeight = theScalingSize.Height;
                            graphInfo.ScaleWidth = theScalingSize.Width;
                            List<WGNode> loopNodes = new List<WGNode>();
                            // A node counts as a loop node when the workflow also has a graph with
                            // that node's name.
                            foreach (WGNode wfNode in graphInfo.GraphNodes)
                            {
                                if (theWorkflow.GetGraph(wfNode.Name) != null)
                                {
                                    loopNodes.Add(wfNode);
                                }
                            }
                            graphInfo.LoopNodes = loopNodes.ToArray();
                            currentControl.Graphs.Add(graphInfo);
                        }
                        currentControl.Highlight = highlightActivity;
                        currentControl.LightBox = historyInLightBox;
                        currentControl.Tooltip = historyInTooltips;
                        // Filled only when tooltips or lightbox is on; otherwise the list is
                        // empty.
                        currentControl.Activites = allActivitiesInHistory;
                        currentControl.ImageUrl = imageUrl;
                        currentControl.IndividualRequest = individualRequest;
                    }
                    else
                    {
                        // List branch: lists every assignment of the process regardless of its
                        // state, not just finished ones.
                        List<ProcessHistoryControlAssignment> allAssignments = new List<ProcessHistoryControlAssignment>();
                        if (currentProcess != null)
                        {
                            var allProcessAssignments = currentProcess._WFAssignment.ToList();
                            // OrderByDescending is a stable sort, so assignments with the same
                            // InternalTag keep their original relative order.
                            allProcessAssignments = allProcessAssignments.OrderByDescending(a => a.InternalTag).ToList();
                            foreach (WFAssignmentModel theAssignment in allProcessAssignments)
                            {
                                var historyAssignment = new ProcessHistoryControlAssignment()
                                {
                                    AssignedDateString = SVUtility.GetUtcFormatTime(theAssignment.AssignedDate),
                                    AssignmentComment = theAssignment.Note,
                                    AssignmentState = Enum.GetName(typeof(WFAssignmentState), theAssignment.Status),
                                    CompletedDateString = SVUtility.GetUtcFormatTime(theAssignment.CompletedDate),
                                    DueDateString = SVUtility.GetUtcFormatTime(theAssignment.DueDate),
                                    ReviewDateString = SVUtility.GetUtcFormatTime(theAssignment.ReviewDate),
                                };
                                var theActor = userList.FirstOrDefault(u => u.UserName == theAssignment.Actor);
                                if (theActor == null)
                                {
                                    theActor = (await _userService.GetByName(theAssignment.Actor)).Result;
                                    if (theActor != null)
                                    {
                                        userList.Add(theActor);
                                    }
                                }
                                if (theActor != null)
                                {
                                    historyAssignment.AssigneeName = theActor.DisplayName;
                                    historyAssignment.AssigneeEmail = theActor.Email;
                                }
                                // TaskName stays unset when no activity definition has the
                                // assignment's InternalTag.
                                WFActivityDefModel correspondingActivity = currentProcDef.WFActivityDef.FirstOrDefault(a => a.InternalTag == theAssignment.InternalTag);
                                if (correspondingActivity != null)
                                {
                                    historyAssignment.TaskName = correspondingActivity.Name;
                                }
                                allAssignments.Add(historyAssignment);
                            }
                        }
                        currentControl.AllAssignments = allAssignments;
                    }
                }
            }
            _logger.LogDebug("Exiting");
            return currentControl;
        }

        /// <summary>
        /// Returns the graph's stored bytes untouched when theDirective is null. Otherwise it draws
        /// on the decoded bitmap, resizes it if a size was requested, and returns PNG bytes. The
        /// out sizes are always assigned, starting from the decoded bitmap's size and a 1-by-1
        /// scale.
        /// </summary>
        private byte[] GetImage(WorkflowGraphicPackagerDirective theDirective, WGWorkflow theWorkflow, int theGraphIndex, out System.Drawing.Size theSize, out System.Drawing.SizeF theScalingSize)
        {
            // Each box sits 6 pixels outside the node's bounds and is 3 pixel rows or columns
            // thick.
            const int BOX_OFFSET = 6;
            const int BOX_HEIGHT = 3;

            WGGraph theGraph = theWorkflow.Graphs[theGraphIndex];
            byte[] graphBytes = theGraph.Graphic;
            byte[] retval = graphBytes;
            using (System.IO.MemoryStream mStream = new System.IO.MemoryStream(graphBytes))
            {
                using (System.Drawing.Bitmap theBitmap = new System.Drawing.Bitmap(mStream))
                {
                    System.Drawing.Bitmap eventualBitmap = theBitmap;
                    theSize = theBitmap.Size;
                    theScalingSize = new System.Drawing.SizeF(1f, 1f);

                    #region #Draw Highlight Boxes

                    if (theDirective != null)
                    {
                        // Highlight boxes are drawn straight onto the decoded bitmap, so a later
                        // resize scales the boxes along with the graph.
                        using (System.Drawing.Graphics theGraphics = System.Drawing.Graphics.FromImage(theBitmap))
                        {
                            if (theDirective.HighlightedNodes != null)
                            {
                                // For each highlighted name, only the first node in graph order
                                // that ShouldHighlight accepts gets a box, because of the break
                                // below.
                                foreach (string theNodeName in theDirective.HighlightedNodes)
                                {
                                    foreach (WGNode theNode in theGraph.Nodes)
                                    {
                                        bool shouldHighlight = ShouldHighlight(theWorkflow, theNode, theNodeName);
                                        if (shouldHighlight)
                                        {
                                            // Worked example: a node at Left 100, Top 50, Width
                                            // 80, Height 40. The top edge covers rows 44 to 46
                                            // from x 94 to 185, and the left edge covers columns
                                            // 94 to 96 from y 44 to 95. The right edge covers
                                            // columns 185 down to 183, and the bottom edge covers
                                            // rows 95 down to 93.
                                            for (int ctr = 0; ctr < BOX_HEIGHT; ctr++)
                                            {
                                                System.Drawing.Point theStart = new System.Drawing.Point(theNode.Left - BOX_OFFSET, theNode.Top - BOX_OFFSET + ctr);
                                                System.Drawing.Point theStop = new System.Drawing.Point(theNode.Left + theNode.Width + BOX_OFFSET - 1, theNode.Top - BOX_OFFSET + ctr);
                                                theGraphics.DrawLine(new System.Drawing.Pen(System.Drawing.Color.Black), theStart, theStop);

                                                theStart = new System.Drawing.Point(theNode.Left - BOX_OFFSET + ctr, theNode.Top - BOX_OFFSET);
                                                theStop = new System.Drawing.Point(theNode.Left - BOX_OFFSET + ctr, theNode.Top + theNode.Height + BOX_OFFSET - 1);
                                                theGraphics.DrawLine(new System.Drawing.Pen(System.Drawing.Color.Black), theStart, theStop);

                                                theStart = new System.Drawing.Point(theNode.Left + theNode.Width + BOX_OFFSET - ctr - 1, theNode.Top - BOX_OFFSET);
                                                theStop = new System.Drawing.Point(theNode.Left + theNode.Width + BOX_OFFSET - ctr - 1, theNode.Top + theNode.Height + BOX_OFFSET - 1);
                                                theGraphics.DrawLine(new System.Drawing.Pen(System.Drawing.Color.Black), theStart, theStop);

                                                theStart = new System.Drawing.Point(theNode.Left - BOX_OFFSET, theNode.Top + theNode.Height + BOX_OFFSET - ctr - 1);
                                                theStop = new System.Drawing.Point(theNode.Left + theNode.Width + BOX_OFFSET - 1, theNode.Top + theNode.Height + BOX_OFFSET - ctr - 1);
                                                theGraphics.DrawLine(new System.Drawing.Pen(System.Drawing.Color.Black), theStart, theStop);
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            #endregion #Draw Highlight Boxes

                            // A resize happens when either requested dimension is non-zero. A zero
                            // dimension is derived from the other one to keep the aspect ratio.
                            // Example: a 400x200 bitmap with requested width 0 and height 100
                            // gives a scale of 0.5 and a width of 200.
                            if (theDirective.RequestedSize.Width != 0 || theDirective.RequestedSize.Height != 0)
                            {
                                int newWidth = theDirective.RequestedSize.Width;
                                int newHeight = theDirective.RequestedSize.Height;
                                if (newWidth == 0)
                                {
                                    float scaleCalc = (float)newHeight / theBitmap.Height;
                                    newWidth = (int)(scaleCalc * theBitmap.Width);
                                }
                                else if (newHeight == 0)
                                {
                                    float scaleCalc = (float)newWidth / theBitmap.Width;
                                    newHeight = (int)(scaleCalc * theBitmap.Height);
                                }
                                // The source bitmap is redrawn into a new bitmap of the target
                                // size using bicubic, high-quality settings.
                                System.Drawing.Bitmap sizedBitmap = new System.Drawing.Bitmap(newWidth, newHeight);
                                using (System.Drawing.Graphics scaleGraphics = System.Drawing.Graphics.FromImage(sizedBitmap))
                                {
                                    scaleGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                    scaleGraphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                                    scaleGraphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                    scaleGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                    scaleGraphics.DrawImage(theBitmap, new System.Drawing.Rectangle(0, 0, newWidth, newHeight));
                                    eventualBitmap = sizedBitmap;
                                }
                                theSize = new System.Drawing.Size(newWidth, newHeight);
                                // The scale is the new size over the original size per axis; 400
                                // wide resized to 200 gives 0.5. The caller stores it as
                                // ScaleWidth and ScaleHeight.
                                theScalingSize = new System.Drawing.SizeF((float)newWidth / theBitmap.Width, (float)newHeight / theBitmap.Height);
                            }
                            System.IO.MemoryStream eventualMemoryStream = new System.IO.MemoryStream();
                            // Whatever the stored graphic's format, a directive always leads to
                            // PNG output.
                            eventualBitmap.Save(eventualMemoryStream, System.Drawing.Imaging.ImageFormat.Png);
                            eventualMemoryStream.Close();
                            retval = eventualMemoryStream.GetBuffer();
                        }
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Accepts a node whose name equals the highlighted name. It also accepts a node that has
        /// its own graph when the path that GetNodePath returns for the highlighted name contains
        /// that node's name. A null path gives false.
        /// </summary>
        private bool ShouldHighlight(WGWorkflow theWorkflow, WGNode theNode, string theNodeName)
        {
            bool result = false;
            if (theNode.Name == theNodeName)
            {
                result = true;
            }

            if (!result)
            {
                WGGraph subGraph = theWorkflow.GetGraph(theNode.Name);
                if (subGraph != null)
                {
                    string[] path = theWorkflow.GetNodePath(theNodeName);
                    if (path != null)
                    {
                        for (int pathCtr = 0; pathCtr < path.Length; pathCtr++)
                        {
                            if (theNode.Name == path[pathCtr])
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }        
    }
}
