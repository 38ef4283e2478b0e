using System.Collections.Generic;

namespace SydeLio.Models
{
    public interface IDisplayWriteModelGenerator
    {
        RequestModel[] GetDisplayWriteModels();
        Dictionary<RequestModel, byte[]> GetExpectedFrames();
    }
}
