using System;
using System.Xml.Serialization;
using System.Web.Services.Protocols;



namespace PellaLor.Exchange.Ex2019WebServices {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void UninstallAppCompletedEventHandler(object sender, UninstallAppCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void UnpinTeamMailboxCompletedEventHandler(object sender, UnpinTeamMailboxCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void UnsubscribeCompletedEventHandler(object sender, UnsubscribeCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void UpdateDelegateCompletedEventHandler(object sender, UpdateDelegateCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void UpdateFolderCompletedEventHandler(object sender, UpdateFolderCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void UpdateInboxRulesCompletedEventHandler(object sender, UpdateInboxRulesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void UpdateItemCompletedEventHandler(object sender, UpdateItemCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void UpdateItemInRecoverableItemsCompletedEventHandler(object sender, UpdateItemInRecoverableItemsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void UpdateMeetingInstanceCompletedEventHandler(object sender, UpdateMeetingInstanceCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void UpdateMeetingSpaceCompletedEventHandler(object sender, UpdateMeetingSpaceCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void UpdateUserConfigurationCompletedEventHandler(object sender, UpdateUserConfigurationCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void UploadItemsCompletedEventHandler(object sender, UploadItemsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/exchange/services/2006/types")]
    public enum UserConfigurationDictionaryObjectTypesType {
        
        DateTime,
        
        Boolean,
        
        Byte,
        
        String,
        
        Integer32,
        
        UnsignedInteger32,
        
        Integer64,
        
        UnsignedInteger64,
        
        StringArray,
        
        ByteArray,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/exchange/services/2006/types")]
    [System.FlagsAttribute()]
    public enum UserConfigurationPropertyType {
        
        Id = 1,
        
        Dictionary = 2,
        
        XmlData = 4,
        
        BinaryData = 8,
        
        All = 16,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/exchange/services/2006/types")]
    public enum UserPhotoSizeType {
        
        HR48x48,
        
        HR64x64,
        
        HR96x96,
        
        HR120x120,
        
        HR240x240,
        
        HR360x360,
        
        HR432x432,
        
        HR504x504,
        
        HR648x648,
        
        HR1024xN,
        
        HR1920xN,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/exchange/services/2006/types")]
    public enum UserPhotoTypeType {
        
        UserPhoto,
        
        ProfileHeaderPhoto,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/exchange/services/2006/types")]
    public enum ViewFilterType {
        
        All,
        
        Flagged,
        
        HasAttachment,
        
        ToOrCcMe,
        
        Unread,
        
        TaskActive,
        
        TaskOverdue,
        
        TaskCompleted,
        
        NoClutter,
        
        Clutter,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/exchange/services/2006/types")]
    [System.FlagsAttribute()]
    public enum WarmupOptionsType {
        
        None = 1,
        
        Suggestions = 2,
        
        Results = 4,
        
        All = 8,
    }
}
