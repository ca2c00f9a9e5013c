/*
 * Binding wrapper around a release record. Each text field reads and writes straight through to
 * the wrapped DTO and raises PropertyChanged only when the value differs. The identifiers are
 * read-only. The DTO is kept private, so callers can reach its data only through these properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using F4P4SignalIRLib.DTOs;
using System;

namespace ProjectStoryBinMaker.Model;

public class ObservableReleaseDto : ObservableObject
{
    /// <summary>
    /// Private, so code outside this class cannot get the underlying ReleaseDto back from the
    /// wrapper.
    /// </summary>
    private ReleaseDto Dto { get; }

    public ObservableReleaseDto(ReleaseDto dto)
    {
        Dto = dto;
    }

    public int ReleaseProjectId => Dto.ProjectId;
    public int ReleaseId => Dto.ReleaseId;

    /// <summary>
    /// All setters compare with the current DTO value first, so assigning the same string does not
    /// raise PropertyChanged.
    /// </summary>
    public string ProjectName
    {
        get => Dto.ProjectName;
        set
        {
            if (Dto.ProjectName != value)
            {
                Dto.ProjectName = value;
                OnPropertyChanged();
            }
        }
    }
    public string DisplayName
    {
        get => Dto.DisplayName;
        set
        {
            if (Dto.DisplayName != value)
            {
                Dto.DisplayName = value;
                OnPropertyChanged();
            }
        }
    }
    public string Description
    {
        get => Dto.Description;
        set
        {
            if (Dto.Description != value)
            {
                Dto.Description = value;
                OnPropertyChanged();
            }
        }
    }
    public string Version
    {
        get => Dto.Version;
        set
        {
            if (Dto.Version != value)
            {
                Dto.Version = value;
                OnPropertyChanged();
            }
        }
    }
    public string ManifestPath
    {
        get => Dto.ManifestPath;
        set
        {
            if (Dto.ManifestPath != value)
            {
                Dto.ManifestPath = value;
                OnPropertyChanged();
            }
        }
    }
    /// <summary>
    /// Exposed under a different name from the DTO field it maps to, RootPath; bindings must use
    /// AssetsRootPath.
    /// </summary>
    public string AssetsRootPath
    {
        get => Dto.RootPath;
        set
        {
            if (Dto.RootPath != value)
            {
                Dto.RootPath = value;
                OnPropertyChanged();
            }
        }
    }

}
