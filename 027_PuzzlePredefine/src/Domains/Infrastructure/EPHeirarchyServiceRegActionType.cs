/*
 * Registration actions whose values 0 to 5 parallel EPDedicatedServiceRegActionType by name, with
 * 6 to 8 adding sub-task update, delete and service allocation.
 */
namespace Puzzle.Predefine.Domains.Infrastructure
{
    public enum EPHeirarchyServiceRegActionType
    {

        HeirarchyTaskAddOrUpdate = 0,

        HeirarchyTaskDelete = 1,

        HeirarchyTaskDeleteAll = 2,

        HeirarchyStepTaskRegister = 3,

        HeirarchyStepTaskUnRegister = 4,

        HeirarchyStepTaskUnRegisterAll = 5,

        HeirarchySubTaskAddOrUpdate = 6,

        HeirarchySubTaskDelete = 7,

        HeirarchySubTaskServiceAllocate = 8,
    }
}
