/*
 * Declares the asynchronous contract for editable lookup tables: locales, operating systems,
 * firmware update components, file types and statuses, PacBrands, products and product types, plus
 * a time-window query over logs. Creates return an int and updates return a bool.
 */
using System;
using Solralia.Common.Models.DTO.v2;
using Solralia.Common.Models.Entities.v2;
using Solralia.Common.Models.RequestAndResponse.v2.Requests;
using Solralia.Common.Models.RequestAndResponse.v3.Requests;
using Solralia.Common.Models.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solralia.Common.Contracts.v2
{
    public interface ILookupDataService
    {
        // Locales
        Task<int> CreateLocale(CreateLocaleRequest request);

        /// <summary>
        /// Updates take the row id separately from the request body and report the outcome as a
        /// bool.
        /// </summary>
        Task<bool> UpdateLocale(int id, UpdateLocaleRequest request);

        Task<IEnumerable<LocaleModel>> GetAllLocales();

        /// <summary>
        /// Locale reads return LocaleModel DTOs.
        /// </summary>
        Task<LocaleModel> GetLocaleById(int id);

        // Operating Systems
        Task<IEnumerable<Solralia.Common.Models.Entities.v2.OperatingSystem>> GetAllOS();

        /// <summary>
        /// Operating system reads return the v2 entity type, fully qualified to avoid a clash with
        /// System.OperatingSystem.
        /// </summary>
        Task<Solralia.Common.Models.Entities.v2.OperatingSystem> GetOSById(int id);

        /// <summary>
        /// Creation takes the OperatingSystemModel DTO rather than a dedicated request type.
        /// </summary>
        Task<int> CreateOS(OperatingSystemModel request);

        /// <summary>
        /// Only the name can be changed through this update.
        /// </summary>
        Task<bool> UpdateOS(int id, string name);

        // FirmwareUpdateComponents
        Task<IEnumerable<FirmwareUpdateComponentModel>> GetAllFirmwareUpdateComponents();

        Task<FirmwareUpdateComponentModel> GetFirmwareUpdateComponentById(int id);

        Task<int> CreateFirmwareUpdateComponent(CreateFirmwareUpdateComponentRequest request);

        Task<bool> UpdateFirmwareUpdateComponent(int id, UpdateFirmwareUpdateComponentRequest request);

        // FirmwareUpdateFileTypes
        Task<int> CreateFirmwareUpdateFileType(CreateFirmwareUpdateFileTypeRequest request);

        Task<bool> UpdateFirmwareUpdateFileType(int id, UpdateFirmwareUpdateFileTypeRequest request);

        /// <summary>
        /// File type reads return entity objects rather than DTOs, as do the status reads below.
        /// </summary>
        Task<FirmwareUpdateFileType> GetFirmwareUpdateFileTypeById(int id);

        Task<IEnumerable<FirmwareUpdateFileType>> GetAllFirmwareUpdateFileTypes();

        // FirmwareUpdateStatuses
        Task<int> CreateFirmwareUpdateStatus(CreateFirmwareUpdateStatusRequest request);

        Task<bool> UpdateFirmwareUpdateStatus(int id, UpdateFirmwareUpdateStatusRequest request);

        Task<FirmwareUpdateStatus> GetFirmwareUpdateStatusById(int id);

        Task<IEnumerable<FirmwareUpdateStatus>> GetAllFirmwareUpdateStatuses();

        // PacBrands
        Task<IEnumerable<PacBrandModel>> GetAllPacBrands();

        Task<PacBrandModel> GetPacBrandById(int id);

        Task<int> CreatePacBrand(CreatePacBrandRequest request);

        Task<bool> UpdatePacBrand(int id, UpdatePacBrandRequest request);

        // Products
        Task<List<ProductModel>> GetAllProducts(bool showDeleted);

        Task<ProductModel> GetProductById(int id);

        /// <summary>
        /// Products can also be found by their model number string.
        /// </summary>
        Task<ProductModel> GetProductByModel(string modelNumber);

        /// <summary>
        /// Products are created and updated through dedicated request types.
        /// </summary>
        Task<int> CreateProduct(CreateProductRequest request);

        Task<bool> UpdateProduct(int id, UpdateProductRequest request);

        // product type
        Task<List<ProductType>> GetAllProductTypes();

        //Logs
        Task<List<Logs>> GetAllLogs(string appname, DateTime startDateTime, DateTime endDateTime);
    }
}
