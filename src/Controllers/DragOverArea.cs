// Declared in CustomizedViewsController.cs; stands here until #8 takes that file into the build
namespace Renraro.ClientAPI.Controllers
{
    public enum DragOverArea
    {
        None,
        Above,
        Into,
        Below
    }
}
