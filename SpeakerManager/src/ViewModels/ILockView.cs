/*
 * Lets a view respond to a lock model and an argument.
 */
namespace SpeakerManager.ViewModels
{
    /// <summary>
    /// 锁视图接口
    /// </summary>
    public interface ILockView
    {
        public void ControlLockView(LockModel lockModel, object argument);
    }
}
