using System;
using Foundation;
using ObjCRuntime;
using CoreGraphics;
using DTDevices_ApiDefinition;

namespace ObveTra.Sdk.iOS {
	// @interface DTCertificateInfo : NSObject
	[BaseType (typeof(NSObject))]
	interface DTCertificateInfo {
		// -(int)slot;
		// -(void)setSlot:(int)v;
		[Export ("slot")]
		int Slot { get; set; }

		// -(uint32_t)usage;
		// -(void)setUsage:(uint32_t)v;
		[Export ("usage")]
		uint Usage { get; set; }

		// -(uint32_t)version;
		// -(void)setVersion:(uint32_t)v;
		[Export ("version")]
		uint Version { get; set; }
	}

	// @interface DTPrinterInfo : NSObject
	[BaseType (typeof(NSObject))]
	interface DTPrinterInfo {
		// -(BOOL)labelModeActive;
		// -(void)setLabelModeActive:(BOOL)v;
		[Export ("labelModeActive")]
		bool LabelModeActive { get; set; }

		// -(BOOL)labelModeSupported;
		// -(void)setLabelModeSupported:(BOOL)v;
		[Export ("labelModeSupported")]
		bool LabelModeSupported { get; set; }

		// -(int)maxPageModeHeightPx;
		// -(void)setMaxPageModeHeightPx:(int)v;
		[Export ("maxPageModeHeightPx")]
		int MaxPageModeHeightPx { get; set; }

		// -(int)maxPageModeWidthPx;
		// -(void)setMaxPageModeWidthPx:(int)v;
		[Export ("maxPageModeWidthPx")]
		int MaxPageModeWidthPx { get; set; }

		// -(BOOL)pageModeSupported;
		// -(void)setPageModeSupported:(BOOL)v;
		[Export ("pageModeSupported")]
		bool PageModeSupported { get; set; }

		// -(BOOL)paperPresent;
		// -(void)setPaperPresent:(BOOL)v;
		[Export ("paperPresent")]
		bool PaperPresent { get; set; }

		// -(int)paperWidthInch;
		// -(void)setPaperWidthInch:(int)v;
		[Export ("paperWidthInch")]
		int PaperWidthInch { get; set; }

		// -(int)paperWidthPx;
		// -(void)setPaperWidthPx:(int)v;
		[Export ("paperWidthPx")]
		int PaperWidthPx { get; set; }

		// -(int)resolutionDPI;
		// -(void)setResolutionDPI:(int)v;
		[Export ("resolutionDPI")]
		int ResolutionDPI { get; set; }
	}

	// @interface DTPinpadInfo : NSObject
	[BaseType (typeof(NSObject))]
	interface DTPinpadInfo {
		// -(uint32_t)cpuHALVersion;
		// -(void)setCpuHALVersion:(uint32_t)v;
		[Export ("cpuHALVersion")]
		uint CpuHALVersion { get; set; }

		// -(uint32_t)cpuLoaderVersion;
		// -(void)setCpuLoaderVersion:(uint32_t)v;
		[Export ("cpuLoaderVersion")]
		uint CpuLoaderVersion { get; set; }

		// -(NSData *)cpuSerial;
		// -(void)setCpuSerial:(NSData *)v;
		[Export ("cpuSerial", ArgumentSemantic.Copy)]
		NSData CpuSerial { get; set; }

		// -(uint32_t)cpuVersion;
		// -(void)setCpuVersion:(uint32_t)v;
		[Export ("cpuVersion")]
		uint CpuVersion { get; set; }

		// -(NSString *)fwName;
		// -(void)setFwName:(NSString *)v;
		[Export ("fwName", ArgumentSemantic.Copy)]
		string FwName { get; set; }

		// -(uint32_t)fwVersion;
		// -(void)setFwVersion:(uint32_t)v;
		[Export ("fwVersion")]
		uint FwVersion { get; set; }

		// -(NSString *)loaderName;
		// -(void)setLoaderName:(NSString *)v;
		[Export ("loaderName", ArgumentSemantic.Copy)]
		string LoaderName { get; set; }

		// -(uint32_t)loaderVersion;
		// -(void)setLoaderVersion:(uint32_t)v;
		[Export ("loaderVersion")]
		uint LoaderVersion { get; set; }

		// -(NSData *)pinpadSerial;
		// -(void)setPinpadSerial:(NSData *)v;
		[Export ("pinpadSerial", ArgumentSemantic.Copy)]
		NSData PinpadSerial { get; set; }
	}

	// @interface DTRFCardInfo : NSObject
	[BaseType (typeof(NSObject))]
	interface DTRFCardInfo {
		// -(int)AFI;
		// -(void)setAFI:(int)v;
		[Export ("AFI")]
		int Afi { get; set; }

		// -(int)ATQA;
		// -(void)setATQA:(int)v;
		[Export ("ATQA")]
		int Atqa { get; set; }

		// -(int)blockSize;
		// -(void)setBlockSize:(int)v;
		[Export ("blockSize")]
		int BlockSize { get; set; }

		// -(int)cardIndex;
		// -(void)setCardIndex:(int)v;
		[Export ("cardIndex")]
		int CardIndex { get; set; }

		// -(int)DSFID;
		// -(void)setDSFID:(int)v;
		[Export ("DSFID")]
		int Dsfid { get; set; }

		// -(NSData *)felicaPMm;
		// -(void)setFelicaPMm:(NSData *)v;
		[Export ("felicaPMm", ArgumentSemantic.Copy)]
		NSData FelicaPMm { get; set; }

		// -(NSData *)felicaRequestData;
		// -(void)setFelicaRequestData:(NSData *)v;
		[Export ("felicaRequestData", ArgumentSemantic.Copy)]
		NSData FelicaRequestData { get; set; }

		// -(int)nBlocks;
		// -(void)setNBlocks:(int)v;
		[Export ("nBlocks")]
		int NBlocks { get; set; }

		// -(int)SAK;
		// -(void)setSAK:(int)v;
		[Export ("SAK")]
		int Sak { get; set; }

		// -(RfCardTypes)type;
		// -(void)setType:(RfCardTypes)v;
		[Export ("type", ArgumentSemantic.Assign)]
		RfCardTypes Type { get; set; }

		// -(NSString *)typeStr;
		// -(void)setTypeStr:(NSString *)v;
		[Export ("typeStr", ArgumentSemantic.Copy)]
		string TypeStr { get; set; }

		// -(NSData *)UID;
		// -(void)setUID:(NSData *)v;
		[Export ("UID", ArgumentSemantic.Copy)]
		NSData Uid { get; set; }
	}

	// @interface DTEMV2Info : NSObject
	[BaseType (typeof(NSObject))]
	interface DTEMV2Info {
		// -(int)configurationVersion;
		// -(void)setConfigurationVersion:(int)v;
		[Export ("configurationVersion")]
		int ConfigurationVersion { get; set; }

		// -(int)contactCAPKVersion;
		// -(void)setContactCAPKVersion:(int)v;
		[Export ("contactCAPKVersion")]
		int ContactCAPKVersion { get; set; }

		// -(int)contactConfigurationVersion;
		// -(void)setContactConfigurationVersion:(int)v;
		[Export ("contactConfigurationVersion")]
		int ContactConfigurationVersion { get; set; }

		// -(int)contactlessCAPKVersion;
		// -(void)setContactlessCAPKVersion:(int)v;
		[Export ("contactlessCAPKVersion")]
		int ContactlessCAPKVersion { get; set; }

		// -(int)contactlessConfigurationVersion;
		// -(void)setContactlessConfigurationVersion:(int)v;
		[Export ("contactlessConfigurationVersion")]
		int ContactlessConfigurationVersion { get; set; }

		// -(int)emvKernelVersion;
		// -(void)setEmvKernelVersion:(int)v;
		[Export ("emvKernelVersion")]
		int EmvKernelVersion { get; set; }
	}
}
