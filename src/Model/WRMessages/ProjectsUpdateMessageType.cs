/*
 * Five project update kinds numbered 0 to 4; reordering them changes each member's underlying
 * number.
 */
namespace ProjectStoryBinMaker.Model.WRMessages;

public enum ProjectsUpdateMessageType
{
    AddedToProject,
    RemovedFromProject,
    ProjectRoleUpdated,
    ProjectRemoved,
    JoinRequestRejected
}
