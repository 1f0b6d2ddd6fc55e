/*
 * Six registration actions: add, update or delete dedicated tasks, and register or unregister step
 * tasks.
 */
namespace Puzzle.Predefine.Domains.Infrastructure
{
    public enum EPDedicatedServiceRegActionType
    {
        DedicatedTaskAddOrUpdate = 0,

        DedicatedTaskDelete = 1,

        DedicatedTaskDeleteAll = 2,

        StepTaskRegister = 3,

        StepTaskUnRegister = 4,

        StepTaskUnRegisterAll = 5,
    }
}
