/*
 * Converts between view-model settings and DSP payloads: ToDSPParameterPayload builds a payload,
 * and SetToViewModel applies a received one.
 */
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;

namespace SpeakerManager.ViewModels
{
    public interface IDSPParameterConverter
    {
        /// <summary>
        /// 获取参数格式内容
        /// </summary>
        /// <returns></returns>
        public DSPPayload ToDSPParameterPayload();

        /// <summary>
        /// 将参数格式内容设置到视图模型
        /// </summary>
        /// <param name="payload"></param>
        public void SetToViewModel(IPayload payload);
    }
}
