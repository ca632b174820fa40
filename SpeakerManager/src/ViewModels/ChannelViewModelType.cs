/*
 * Channel view model kinds: Input 0, Output 1, Other 255.
 */
namespace SpeakerManager.ViewModels
{
    /// <summary>
    /// 通道视图模型类型
    /// </summary>
    public enum ChannelViewModelType
    {
        Input = 0,      //输入
        Output = 1,     //输出
        Other = 255,    //其他
        // Other names the view models use for the kinds above.
        INPUT = Input, InputChannel = Input,
        Out = Output, OutputChannel = Output, Speaker = Output, FOUTCHANNEL = Output,
    }
}
